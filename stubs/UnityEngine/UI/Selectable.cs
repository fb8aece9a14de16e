// Stand-in for Unity's UnityEngine.UI controls: Selectable, Button, Toggle, ToggleGroup, Slider and
// InputField keep their values and raise their events as Unity's do. A click (PointerInput) reaches
// Button and Toggle through IPointerClickHandler.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        [SerializeField] private bool _interactable = true;
        [SerializeField] private Graphic _targetGraphic;

        public bool interactable { get { return _interactable; } set { _interactable = value; } }
        public Graphic targetGraphic { get { return _targetGraphic; } set { _targetGraphic = value; } }
        public Image image { get { return _targetGraphic as Image; } set { _targetGraphic = value; } }

        public bool IsActive() { return isActiveAndEnabled; }

        // A CanvasGroup above with interactable off disables the control, as in Unity.
        public virtual bool IsInteractable()
        {
            if (!_interactable) { return false; }
            foreach (CanvasGroup g in GetComponentsInParent<CanvasGroup>(true))
            {
                if (!g.interactable) { return false; }
            }
            return true;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [System.Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent _onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return _onClick; } set { _onClick = value; } }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable()) { _onClick.Invoke(); }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [System.Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool _isOn;
        [SerializeField] private ToggleGroup _group;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn { get { return _isOn; } set { Set(value); } }

        public ToggleGroup group
        {
            get { return _group; }
            set
            {
                ToggleGroup old = _group;
                _group = value;
                if (value != null && value != old && _isOn && IsActive()) { value.NotifyToggleOn(this); }
            }
        }

        // In a group that can't be switched off, the last toggle on stays on (and still reports).
        private void Set(bool value)
        {
            if (_isOn == value) { return; }
            _isOn = value;
            if (_group != null && IsActive() && (_isOn || (!_group.AnyTogglesOn() && !_group.allowSwitchOff)))
            {
                _isOn = true;
                _group.NotifyToggleOn(this);
            }
            onValueChanged.Invoke(_isOn);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable()) { isOn = !isOn; }
        }
    }

    public class ToggleGroup : MonoBehaviour
    {
        [SerializeField] private bool _allowSwitchOff;

        public bool allowSwitchOff { get { return _allowSwitchOff; } set { _allowSwitchOff = value; } }

        // Members are the enabled toggles on active objects that name this group, as Unity registers them on enable.
        private Toggle[] Members()
        {
            return System.Array.FindAll(FindObjectsOfType<Toggle>(), t => t.group == this && t.IsActive());
        }

        public bool AnyTogglesOn() { return System.Array.Exists(Members(), t => t.isOn); }

        public void NotifyToggleOn(Toggle toggle)
        {
            foreach (Toggle t in Members())
            {
                if (t != toggle) { t.isOn = false; }
            }
        }
    }

    public class Slider : Selectable
    {
        [System.Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float _minValue;
        [SerializeField] private float _maxValue = 1f;
        [SerializeField] private bool _wholeNumbers;
        [SerializeField] private float _value;
        public SliderEvent onValueChanged = new SliderEvent();

        public float minValue { get { return _minValue; } set { _minValue = value; Set(_value); } }
        public float maxValue { get { return _maxValue; } set { _maxValue = value; Set(_value); } }
        public bool wholeNumbers { get { return _wholeNumbers; } set { _wholeNumbers = value; Set(_value); } }
        public float value { get { return _wholeNumbers ? (float)System.Math.Round(_value) : _value; } set { Set(value); } }

        // Clamped to the range (and rounded for whole numbers); only a change is reported.
        private void Set(float input)
        {
            float v = Mathf.Clamp(input, _minValue, _maxValue);
            if (_wholeNumbers) { v = (float)System.Math.Round(v); }
            if (_value == v) { return; }
            _value = v;
            onValueChanged.Invoke(v);
        }
    }

    public class InputField : Selectable
    {
        [SerializeField] private string _text = "";
        [SerializeField] private Text _textComponent;

        // The label shows what was typed, as Unity's InputField draws its text there.
        public string text { get { return _text; } set { _text = value ?? ""; if (_textComponent) { _textComponent.text = _text; } } }
        public Text textComponent { get { return _textComponent; } set { _textComponent = value; if (value) { value.text = _text; } } }
    }
}
