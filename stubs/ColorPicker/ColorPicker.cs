// Stand-in for the colour picker's ColorPicker: the parent of the picker parts. It keeps an HSBColor,
// takes a hue from the parts' SetHue message, hands the colour back to the parts (SetColor) and sends
// it to its receiver (OnColorChange).
using UnityEngine;

public class ColorPicker : MonoBehaviour
{
    [SerializeField]
    private GameObject _receiver;

    private HSBColor _color = new HSBColor { h = 0, s = 1, b = 1, a = 1 };

    void Start()
    {
        Changed();
    }

    void SetHue(float hue)
    {
        _color.h = hue;
        Changed();
    }

    private void Changed()
    {
        BroadcastMessage("SetColor", _color, SendMessageOptions.DontRequireReceiver);
        if (_receiver)
        {
            _receiver.SendMessage("OnColorChange", _color, SendMessageOptions.DontRequireReceiver);
        }
    }
}
