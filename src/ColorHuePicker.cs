/*
 * Sends a color's hue to its own drag point and broadcasts dragged x positions as hues through the
 * parent's hierarchy.
 */
using UnityEngine;

public class ColorHuePicker : MonoBehaviour
{
    void SetColor(HSBColor color)
    {
        SendMessage("SetDragPoint", new Vector3(color.h, 0, 0));
    }

    void OnDrag(Vector3 point)
    {
        transform.parent.BroadcastMessage("SetHue", point.x);
    }
}
