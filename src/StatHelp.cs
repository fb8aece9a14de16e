using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;

/// <summary>
/// Used to hold/help display information about a specific stat for the info popup.
/// </summary>
public class StatHelp : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler, IPointerClickHandler
{
    [SerializeField] private int _stat;

    private StatsDisplayer _displayer;
    private Button _button;
    private float _currentHoldTime = 0f;
    /// <summary>
    /// A press held for 0.5 s opens the help; a release before 0.2 s counts as a tap.
    /// </summary>
    private const float _holdTimer = 0.5f;
    private const float _clickTimer = 0.2f;
    private const float _cursorTolerance = 0.5f;

    void Awake()
    {
        _displayer = GetComponentInParent<StatsDisplayer>();
        _button = GetComponentInParent<Button>();
    }

    /// <summary>
    /// Wait for a hold timer to display help.
    /// </summary>
	public void Hold()
    {
        // Stops any running timer first, so repeated presses never leave two timers counting.
        StopAllCoroutines();
        StartCoroutine(hold());
    }

    IEnumerator hold()
    {
        // The time is counted by hand rather than waited, so OnPointerClick can read how long the
        // press lasted.
        _currentHoldTime = 0f;
        while (_currentHoldTime < _holdTimer)
        {
            _currentHoldTime += Time.deltaTime;
            yield return null;
        }

        _displayer.ShowHelp(_stat);
    }

    void CheckCursor(float movement)
    {
        if (movement > _cursorTolerance)
        {
            CancelHold(false);
        }
    }

    /// <summary>
    /// Cancel the hold and closes the stat info popup.
    /// </summary>
    /// <param name="click">If true, we are clicking this component, and not holding it.</param>
    public void CancelHold(bool click)
    {
        StopAllCoroutines();
        _displayer.HideHelp();
    }

    /// <summary>
    /// React to the screen being touched.
    /// </summary>
    /// <param name="eventData">Event data.</param>
    public void OnPointerDown(PointerEventData eventData)
    {
        Hold();
    }

    /// <summary>
    /// React to the screen not being touched.
    /// </summary>
    /// <param name="eventData">Event data.</param>
    public void OnPointerUp(PointerEventData eventData)
    {
    }

    /// <summary>
    /// React to the screen being touched outside.
    /// </summary>
    /// <param name="eventData">Event data.</param>
    public void OnPointerExit(PointerEventData eventData)
    {
        CancelHold(false);
    }

    /// <summary>
    /// React to the screen being clicked.
    /// </summary>
    /// <param name="eventData">Event data.</param>
    public void OnPointerClick(PointerEventData eventData)
    {
        // A short tap is forwarded to the parent Button, since this component takes the pointer
        // events. A press lasting between 0.2 and 0.5 s does neither.
        if (_button && _currentHoldTime < _clickTimer)
        {
            _button.onClick.Invoke();
        }

        CancelHold(true);
        // Reset so a later click isn't judged by this press's time.
        _currentHoldTime = 0f;
    }
}
