/*
 * Shows or hides an info box: Show activates the object first and then sets its title, description
 * and icon, while Hide only deactivates it.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatInfo : MonoBehaviour
{
    [SerializeField]
    private Text _title = null;
    [SerializeField]
    private Text _description = null;
    [SerializeField]
    private Image _icon = null;

    public void Show(string title, string description, Sprite icon)
    {
        gameObject.SetActive(true);
        _title.text = title;
        _description.text = description;
        _icon.sprite = icon;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
