/*
 * Runs a single persistent debug panel that slides sideways when dragged and keeps the runtime
 * tweak values in the static Options. Awake seeds Options from GameSetup and copies them into
 * whichever UI controls are assigned. After that, the public wrappers write control changes back,
 * and FrameRate and SetResolution also apply them to the engine at once. A fast enough drag
 * release starts a coroutine that keeps sliding the panel until it reaches an edge.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DebugMenu : MonoBehaviour, IDragHandler, IEndDragHandler, IBeginDragHandler
{
    [SerializeField]
    private RectTransform _container;

    [SerializeField]
    private float _maxLeft;

    [SerializeField]
    private float _maxRight;

    [SerializeField]
    private float _autoOpenDelta;

    [SerializeField]
    private float _autoOpenSpeed;

    [SerializeField]
    private float _minOpenSpeed;

    [SerializeField, Header("UI")]
    private Toggle _unitControlling;

    [SerializeField]
    private Toggle _areaMode;

    [SerializeField]
    private Slider _cloneAmount;

    [SerializeField]
    private Toggle _shadows;

    [SerializeField]
    private Toggle _animators;

    [SerializeField]
    private Slider _targetFrequency;

    [SerializeField]
    private Toggle _targetKill;

    [SerializeField]
    private Slider _framerate;

    [SerializeField]
    private Slider _resolution;

    [SerializeField, Space]
    private GameObject _fps;

    [SerializeField, Space]
    private GameSetup _setup;


    private static DebugMenu _instance;

    /// <summary>
    /// Read by other components, for example FieldManager reads AreaMode; it stays null until the
    /// first DebugMenu's Awake runs.
    /// </summary>
    public static DebugMenu.DebugOptions Options;

    public static DebugMenu Instance
    {
        get
        {
            return _instance;
        }
    }

    void Awake()
    {
        // A second copy, such as one in a reloaded scene, destroys itself and returns before
        // Options is rebuilt, so values changed at runtime survive reloads.
        if (Instance)
        {
            Destroy(gameObject);
            return;
        }

        _instance = this;

        Options = new DebugOptions();

        Options.UnitControl = _setup.EnableUnitControlling;
        Options.AreaMode = _setup.UseAreaMode;
        Options.CloneAmount = _setup.CloneAmount;
        // Shadows and Animators hold "disable" flags, matching the GameSetup fields they come
        // from.
        Options.Shadows = _setup.DisableShadows;
        Options.Animators = _setup.DisableAnimators;
        Options.TargetFrequency = _setup.LookTargetFrequency;
        Options.TargetKill = _setup.OnlyTargetWhenKilled;
        Options.Framerate = _setup.FrameRate;
        Options.Resolution = _setup.Resolution;

        // Each control is optional, and unassigned ones are skipped, so a partial layout still
        // works.
        if (_unitControlling)
            _unitControlling.isOn = Options.UnitControl;
        if (_areaMode)
            _areaMode.isOn = Options.AreaMode;
        if (_cloneAmount)
            _cloneAmount.value = Options.CloneAmount;
        if (_shadows)
            _shadows.isOn = Options.Shadows;
        if (_animators)
            _animators.isOn = Options.Animators;
        if (_targetFrequency)
            _targetFrequency.value = Options.TargetFrequency;
        if (_targetKill)
            _targetKill.isOn = Options.TargetKill;
        if (_framerate)
            _framerate.value = Options.Framerate;
        if (_resolution)
            _resolution.value = Options.Resolution;

        DisplayFPS(false);

        // Keeps the panel and its static state alive across scene loads, including ones started by
        // ReloadScene.
        DontDestroyOnLoad(this.gameObject);
    }

    // ============ OPTIONS EVENT WRAPPERS ============

    public void UnitControl(bool control)
    {
        Options.UnitControl = control;
    }

    public void AraMode(bool areamode)
    {
        Options.AreaMode = areamode;
    }

    public void CloneAmount(float amount)
    {
        // Slider values are truncated toward zero, so 3.9 becomes 3.
        Options.CloneAmount = (int)amount;
    }

    public void Shadows(bool disable)
    {
        Options.Shadows = disable;
    }

    public void Animators(bool disable)
    {
        Options.Animators = disable;
    }

    public void TargetFrequency(float frequency)
    {
        Options.TargetFrequency = frequency;
    }

    public void TargetKill(bool enable)
    {
        Options.TargetKill = enable;
    }

    public void FrameRate(float framerate)
    {
        Options.Framerate = (int)(framerate);
        Application.targetFrameRate = (int)framerate;
    }

    public void SetResolution(float resolution)
    {
        Options.Resolution = resolution;

        // Scales the resolution stored by MainMenu rather than the current one, so repeated calls
        // don't compound: 1920x1080 at 0.5 gives 960x540 every time.
        Resolution res = MainMenu._originalResolution;
        float mult = Options.Resolution;
        res.width = (int)(MainMenu._originalResolution.width * mult);
        res.height = (int)(MainMenu._originalResolution.height * mult);

        Screen.SetResolution(res.width, res.height, true);
    }

    public void ReloadScene()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    public void UnloadAssets()
    {
        Resources.UnloadUnusedAssets();
    }

    // ============ MENU EVENTS ============ 

    public void DisplayFPS(bool display)
    {
        if (_fps)
            _fps.SetActive(display);
    }

    public void Open(Vector2 direction)
    {
        Open(direction.x);
    }

    /// <summary>
    /// Shifts the anchored x by direction and clamps it. With _maxLeft -300 and _maxRight 0, a
    /// position of -20 moved by +50 ends at 0.
    /// </summary>
    public void Open(float direction)
    {
        Vector2 pos = _container.anchoredPosition;
        pos += Vector2.right * direction;
        if (pos.x < _maxLeft)
        {
            pos.x = _maxLeft;
        }
        else if (pos.x > _maxRight)
        {
            pos.x = _maxRight;
        }

        _container.anchoredPosition = pos;
    }

    IEnumerator AutoOpen(float direction)
    {
        // The loop ends once Open's clamp puts x exactly on an edge. Steps use unscaled time, so
        // the slide still runs when the time scale is zero.
        while (_container.anchoredPosition.x != _maxLeft && _container.anchoredPosition.x != _maxRight)
        {
            Open(direction * Time.unscaledDeltaTime);
            yield return null;
        }
    }

    void IDragHandler.OnDrag(PointerEventData eventData)
    {
        Open(eventData.delta.x);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // Only a release whose last drag delta is larger than _autoOpenDelta slides the panel on
        // by itself.
        if (Mathf.Abs(eventData.delta.x) > _autoOpenDelta)
        {
            float speed = eventData.delta.x;
            // Small deltas are raised to _minOpenSpeed and keep their sign. With 10, a delta of -4
            // becomes -10 and 25 stays 25; both are then multiplied by _autoOpenSpeed.
            if (speed > -_minOpenSpeed && speed < 0)
            {
                speed = -_minOpenSpeed;
            }
            else if (speed < _minOpenSpeed && speed > 0)
            {
                speed = _minOpenSpeed;
            }

            StartCoroutine(AutoOpen(speed * _autoOpenSpeed));
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Cancels a running AutoOpen so the finger and the coroutine don't move the panel
        // together.
        StopAllCoroutines();
    }

    public class DebugOptions
    {
        public bool UnitControl;

        public bool AreaMode;

        public int CloneAmount;

        public bool Shadows;

        public bool Animators;

        public float TargetFrequency;

        public bool TargetKill;

        public int Framerate;

        public float Resolution;
    }
}
