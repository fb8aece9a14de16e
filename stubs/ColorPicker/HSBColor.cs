// Stand-in for the colour picker's HSBColor: hue, saturation, brightness and alpha, each 0..1, with
// the conversion to Color. The receivers of ColorHuePicker's messages are ColorPicker and Draggable
// beside it.
using UnityEngine;

public struct HSBColor
{
    public float h;
    public float s;
    public float b;
    public float a;

    public Color ToColor()
    {
        float value = Mathf.Clamp01(b);
        float sat = Mathf.Clamp01(s);
        // Six sectors of the colour wheel; f is how far into the sector the hue is.
        float sector = (h - Mathf.Floor(h)) * 6f;
        int i = (int)Mathf.Floor(sector) % 6;
        float f = sector - Mathf.Floor(sector);
        float p = value * (1f - sat);
        float q = value * (1f - sat * f);
        float t = value * (1f - sat * (1f - f));
        switch (i)
        {
            case 0: return new Color(value, t, p, a);
            case 1: return new Color(q, value, p, a);
            case 2: return new Color(p, value, t, a);
            case 3: return new Color(p, q, value, a);
            case 4: return new Color(t, p, value, a);
            default: return new Color(value, p, q, a);
        }
    }
}
