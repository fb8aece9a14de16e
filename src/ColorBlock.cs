/*
 * Acts as a clickable colour swatch. A colour that is set is stored and painted on the Image on
 * the same object. A pointer click raises a serialized event carrying that stored colour. Unless
 * transparency is allowed, the incoming alpha is first baked into an opaque tint.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

public class ColorBlock : MonoBehaviour, IPointerClickHandler
{
    private Color _color;
    public Color Color
    {
        get
        {
            return _image.color;
        }

        set
        {
            if (!_allowTransparency)
            {
                // Blends towards white by alpha, so alpha 1 keeps the colour and alpha 0 gives
                // white, then shows it opaque.
                Color colorOut = Color.Lerp(Color.white, value, value.a);
                // For example, red at alpha 0.5 lerps to (1, 0.5, 0.5, 0.75), and forcing alpha
                // gives (1, 0.5, 0.5, 1).
                colorOut.a = 1;
                value = colorOut;
            }

            _color = value;

            // If this runs before Awake has found the Image, the colour is only stored, but clicks
            // still send it.
            if (_image)
            {
                _image.color = _color;
            }
        }
    }

    private Image _image;

    [SerializeField]
    private bool _allowTransparency;

    private void Awake()
    {
        _image = GetComponent<Image>();
    }

    [System.Serializable]
    public class ColorEvent : UnityEvent<Color> { }
    [SerializeField]
    private ColorEvent _OnSelected;

    #region IPointerClickHandler
    /// <summary>
    /// This sends the stored colour, after any blending, as set through the property.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        _OnSelected.Invoke(_color);
    }
    #endregion
}
