// Stand-in for Unity's Canvas, CanvasGroup and RectTransformUtility. Nothing is drawn; a CanvasGroup's
// interactable and blocksRaycasts are honoured by the UI controls and PointerInput.
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        [SerializeField] private float _alpha = 1f;
        [SerializeField] private bool _interactable = true;
        [SerializeField] private bool _blocksRaycasts = true;

        public float alpha { get { return _alpha; } set { _alpha = Mathf.Clamp01(value); } }
        public bool interactable { get { return _interactable; } set { _interactable = value; } }
        public bool blocksRaycasts { get { return _blocksRaycasts; } set { _blocksRaycasts = value; } }
    }

    public static class RectTransformUtility
    {
        // Screen-space overlay canvas: the rect around the transform's position, ignoring rotation and scale.
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector3 p = rect.position;
            Rect r = rect.rect;
            float x = screenPoint.x - p.x, y = screenPoint.y - p.y;
            return x >= r.x && x <= r.x + r.width && y >= r.y && y <= r.y + r.height;
        }
    }
}
