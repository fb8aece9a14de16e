/*
 * Drives the tutorial highlight: given a target by TutorialManager, it shows or hides its image,
 * glides the manager's overlay position and scale toward the target over about 1/_speed seconds of
 * unscaled time, then keeps the overlay pinned to the target every frame. A click on an executable
 * step is forwarded to the target, and the tutorial advances only if that click was handled. Any
 * other click raises the manager's non-executable event and advances directly.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TutorialTarget : MonoBehaviour, IPointerClickHandler
{
    [SerializeField]
    private Transform _target;
    private RectTransform _targetRect;
    private Transform _transform;
    private bool _interactable;
    private TutorialManager _manager;
    private Image _image;
    private float _originalAlpha;
    private bool _executable;
    [SerializeField]
    private float _speed = 1;

    private Vector2 TargetScreenPosition
    {
        get
        {
            // For targets without a RectTransform, the world position is projected into screen
            // space through the main camera.
            return Camera.main.WorldToScreenPoint(_target.position);
        }
    }

    private void Awake()
    {
        _image = GetComponent<Image>();

        if (_image)
        {
            _originalAlpha = _image.color.a;
        }

        _transform = transform;
    }

    public void Setup(TutorialManager manager)
    {
        _manager = manager;
    }

    public void Center()
    {
        // Stops any running glide, which would otherwise overwrite the position set here.
        StopAllCoroutines();
        _transform.position = Vector2.zero;
    }

    public void SetTarget(Transform target, bool center, float size, bool executable)
    {
        // Stopping first keeps an earlier glide from moving the overlay toward the old target.
        // Alpha is restored here and cleared again below only when there is no target.
        StopAllCoroutines();
        var c = _image.color;
        c.a = _originalAlpha;
        _image.color = c;

        _target = target;
        // A null target hides the image and leaves _executable unchanged; clicks then take the
        // else branch in OnPointerClick because _target is false.
        if (!_target)
        {
            _targetRect = null;

            c.a = 0;
            _image.color = c;

            return;
        }

        _targetRect = _target.GetComponent<RectTransform>();
        _executable = executable;

        if (center)
        {
            StartCoroutine(centerOnTarget(size));
        }
        else
        {
            _interactable = true;
        }
    }

    private IEnumerator centerOnTarget(float size)
    {
        // Clicks are ignored during the glide, and Update does not pin the position, so only this
        // loop moves the overlay.
        _interactable = false;
        Vector2 start = _manager.Position;
        Vector2 startSize = _manager.Size;
        Vector2 targetSize = Vector2.one * size;
        float time = 0;

        while (time < 1)
        {
            // Unscaled time keeps the glide running while timeScale is 0; with _speed 2, the glide
            // ends after about half a second.
            time += Time.unscaledDeltaTime * _speed;

            Vector2 position = Vector2.zero;
            // The target point is read again each frame, so a moving target is followed during the
            // glide.
            if (_targetRect)
            {
                position = _targetRect.position;
            }
            else
            {
                position = TargetScreenPosition;
            }

            // time can pass 1 on the last frame, but Vector2.Lerp clamps t to 0..1, so the overlay
            // lands exactly on the target.
            _manager.Position = Vector2.Lerp(start, position, time);

            _manager.Size = Vector2.Lerp(startSize, targetSize, time);

            yield return null;
        }

        _interactable = true;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // An executable step replays the click on the target object so its own handler runs;
        // Execute returns true only if some component handled it.
        if (_executable && _target && _interactable)
        {
            // Captured before the click is forwarded, so Next goes to the tutorial that was
            // current when the click happened, even if the target's handler changes it.
            var currentTutorial = TutorialManager.Instance.CurrentTutorial;
            bool handled = ExecuteEvents.Execute(_target.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);

            if (handled)
            {
                currentTutorial.Next();
            }
        }
        else
        {
            _manager.OnNextStepNonExecutable.Invoke();
            _manager.CurrentTutorial.Next();
        }
    }

    private void Update()
    {
        // Keeps the overlay on the target after the glide, for example when the target scrolls or
        // moves.
        if (_interactable)
        {
            if (_targetRect)
            {
                _manager.Position = _targetRect.position;
            }
            else if (_target)
            {
                _manager.Position = TargetScreenPosition;
            }
        }
    }
}
