/*
 * Stores the color passed to OnColorChange and shows it as a #RRGGBB label to the right of the
 * main camera view's center.
 */
using UnityEngine;

public class ExampleColorReceiver : MonoBehaviour
{
    private Color color;

    void OnColorChange(HSBColor color)
    {
        this.color = color.ToColor();
    }

    void OnGUI()
    {
        var r = Camera.main.pixelRect;
        var rect = new Rect(r.center.x + r.height / 6 + 50, r.center.y, 100, 100);
        GUI.Label(rect, "#" + ToHex(color.r) + ToHex(color.g) + ToHex(color.b));
    }

    /// <summary>
    /// For example, 0.5 gives 127, shown as 7F, and 0.02 gives 5, padded to 05.
    /// </summary>
    string ToHex(float n)
    {
        return ((int)(n * 255)).ToString("X").PadLeft(2, '0');
    }
}
