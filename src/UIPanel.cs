/*
 * Opens and closes a UI panel through whichever mechanism it has: a PopupControl, an Animator
 * driven by the Open bool, or plain activation. Update sets Finish each frame, true when there is
 * no animator or when layer 0 is in the Open state. Animated reports whether an animator was
 * picked up, which PanelButton uses to decide whether to open the next panel itself.
 */
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    [SerializeField]
    private bool _openByDefault = false;
    private Animator _animator;
    private PopupControl _popupControl;
    private const string _open = "Open";
    private bool _finish;
    [SerializeField]
    private bool _ignoreAnimator = false;

    public bool Animated { get { return _animator != null; } }
    public bool OpenByDefault { get { return _openByDefault; } }
    public bool Finish { get { return _finish; } }

    private void Awake()
    {
        // With _ignoreAnimator set, _animator stays null, so the panel counts as not animated even
        // if it has an Animator.
        if (!_ignoreAnimator)
        {
            _animator = GetComponent<Animator>();
        }
        _popupControl = GetComponent<PopupControl>();
    }

    public void Open()
    {
        gameObject.SetActive(true);
        if (_popupControl)
        {
            _popupControl.Open();
        }
        else if(_animator)
        {
            _animator.SetBool(_open, true);
        }
        else
        {
            gameObject.SetActive(true);
        }
    }

    public void Close()
    {
        // Close checks only the animator, so a panel with a PopupControl but no animator is simply
        // deactivated.
        if (_animator)
        {
            _animator.SetBool(_open, false);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public void OpenNextPanel()
    {
        MainMenu.Instance.OpenNextPanel();
    }

    private void Update()
    {
        if (_animator)
        {
            _finish = _animator.GetCurrentAnimatorStateInfo(0).IsName(_open);
        }
        else
        {
            _finish = true;
        }
    }
}
