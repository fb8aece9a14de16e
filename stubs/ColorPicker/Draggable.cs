// Stand-in for the colour picker's Draggable: a point within its rect (x and y from 0 to 1) that
// SetDragPoint places and a pointer drag moves by the drag's distance over the rect's size; each
// move sends OnDrag with the new point.
using UnityEngine;
using UnityEngine.EventSystems;

public class Draggable : MonoBehaviour, IDragHandler
{
    private Vector3 _point;

    void SetDragPoint(Vector3 point)
    {
        _point = point;
    }

    void IDragHandler.OnDrag(PointerEventData eventData)
    {
        Vector2 size = ((RectTransform)transform).sizeDelta;
        _point = new Vector3(Mathf.Clamp01(_point.x + eventData.delta.x / size.x), Mathf.Clamp01(_point.y + eventData.delta.y / size.y), 0);
        SendMessage("OnDrag", _point);
    }
}
