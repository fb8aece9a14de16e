// Stand-in for Unity's UnityEngine.UI graphics: Graphic, Text, Image and ScrollRect hold what the
// scripts write (nothing is drawn). TextAnchor (namespace UnityEngine) lives here beside Text, its only user.
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
        [SerializeField] private Color _color = Color.white;

        public virtual Color color { get { return _color; } set { _color = value; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class Text : Graphic
    {
        [SerializeField] private string _text = "";
        [SerializeField] private TextAnchor _alignment = TextAnchor.UpperLeft;

        public virtual string text { get { return _text; } set { _text = value ?? ""; } }
        public TextAnchor alignment { get { return _alignment; } set { _alignment = value; } }
    }

    public class Image : Graphic
    {
        [SerializeField] private Sprite _sprite;
        [SerializeField] private float _fillAmount = 1f;

        public Sprite sprite { get { return _sprite; } set { _sprite = value; } }
        public float fillAmount { get { return _fillAmount; } set { _fillAmount = Mathf.Clamp01(value); } }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : MonoBehaviour
    {
        // No layout or scrolling motion: positions and velocity are kept as set.
        [SerializeField] private Vector2 _normalizedPosition;
        private Vector2 _velocity;

        public Vector2 normalizedPosition { get { return _normalizedPosition; } set { _normalizedPosition = value; } }
        public float verticalNormalizedPosition { get { return _normalizedPosition.y; } set { _normalizedPosition = new Vector2(_normalizedPosition.x, value); } }
        public Vector2 velocity { get { return _velocity; } set { _velocity = value; } }
    }
}
