/*
 * Mirrors the value of the nearest parent Slider into this object's Text, refreshing on every
 * value change and once in Awake so the label is right before the first change.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderText : MonoBehaviour
{
    private Slider _slider;
    private Text _text;

    private void Awake()
    {
        _slider = GetComponentInParent<Slider>();
        _text = GetComponent<Text>();

        _slider.onValueChanged.AddListener(a =>
        {
            Refresh();
        });
        Refresh();
    }

    private void Refresh()
    {
        _text.text = _slider.value.ToString();
    }
}
