/*
 * Handles a menu button press by optionally closing the panel the button sits in and then telling
 * MainMenu to go home, go back, or queue a chosen panel as the next one. It optionally plays the
 * UI sound, and opens the queued panel immediately only when the button's own panel has no
 * animator.
 */
using UnityEngine;

public class PanelButton : MonoBehaviour
{
    public enum buttonFuntion
    {
        OpenPanel, 
        BackPanel, 
        HomePanel
    }

    private UIPanel _panel;
    [SerializeField]
    private UIPanel _panelToOpen;
    [SerializeField]
    private buttonFuntion _buttonFunction;
    [SerializeField]
    private bool _closePanel = true;
    [SerializeField]
    private bool _playSound = true;

    private void Awake()
    {
        // Press needs the nearest UIPanel on this object or a parent even when _closePanel is
        // false, because it always reads its Animated flag.
        _panel = GetComponentInParent<UIPanel>();
    }

    public void Press()
    {
        if (_closePanel)
        {
            _panel.Close();
        }

        if (_buttonFunction == buttonFuntion.HomePanel)
        {
            MainMenu.Instance.HomePanel();
        }
        else if (_buttonFunction == buttonFuntion.BackPanel)
        {
            MainMenu.Instance.PreviousPanel();
        }
        else
        {
            MainMenu.Instance.NextPanel = _panelToOpen;
        }

        if (_playSound)
        {
            MainMenu.Instance.PlayUI();
        }

        if (!_panel.Animated)
        {
            MainMenu.Instance.OpenNextPanel();
        }
    }
}
