/*
 * In-game HUD controller: one instance registers itself as UIManager.Instance, and most public
 * methods forward button calls to Manager, SaveManager or PhotonManager. Awake spawns its own copy
 * of the joystick prefab and decides whether unit controlling is offered, using the debug menu
 * option when the in-game debug menu is enabled and the game setup flag otherwise, in both cases
 * only when the match allows it. Update then shows the control button, joystick, health and
 * shoot-rate bars and crosshair only in Fps or Tps camera mode, and hides them all otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    private static UIManager _instance;
    [SerializeField]
    private Text[] _gainedGoldTexts;
    [SerializeField]
    private GameObject _controlUnitButton;
    [SerializeField]
    private GameObject _controllingJoystickPrefab;
    private bool _unitControllingEnabled;
    [SerializeField]
    private Slider _healthbar;
    [SerializeField]
    private Slider _shootRate;
    [SerializeField]
    private Animator _hitmark;
    [SerializeField]
    private GameObject _crosshair;
    private const string _hitmarkAnim = "Hitmark";
    private int _hitmarkAnimHash;

    public static UIManager Instance { get { return _instance; } }

    private void Awake()
    {
        _instance = this;

        // The prefab field is replaced by the spawned instance, so later SetActive calls act on
        // the scene copy, not the asset.
        _controllingJoystickPrefab = Instantiate(_controllingJoystickPrefab);

        if (_hitmark)
        {
            // The hash is computed once so Hitmark can trigger by id; without an animator it stays
            // 0, and Hitmark then does nothing.
            _hitmarkAnimHash = Animator.StringToHash(_hitmarkAnim);
        }

        // If the match disallows unit controlling, neither branch runs and _unitControllingEnabled
        // stays false.
        if (Manager.Instance.GameSetup.EnableIngameDebugMenu && GameDatabase.Match.UnitControlling)
        {
            _unitControllingEnabled = DebugMenu.Options.UnitControl;
        }
        else if (GameDatabase.Match.UnitControlling)
        {
            _unitControllingEnabled = Manager.Instance.GameSetup.EnableUnitControlling;
        }
    }

    public void Pause(bool pause)
    {
        Manager.Instance.Pause(pause);
    }

    public void LevelsMenu()
    {
        Manager.Instance.LevelsMenu();
    }

    public void NextLevelMenu()
    {
        Manager.Instance.NextLevelMenu();
    }

    public void RematchCustom()
    {
        Manager.Instance.RematchCustom();
    }

    public void RematchLevel()
    {
        Manager.Instance.RematchLevel();
    }

    public void MultiplayerMenu()
    {
        Manager.Instance.MultiplayerMenu();
    }

    /// <summary>
    /// Disconnects from Photon when a PhotonManager exists, then loads MatchScene.
    /// </summary>
    public void MultiplayerHome()
    {
        if (PhotonManager.Instance != null)
        {
            PhotonManager.Instance.Disconnect();
        }

        Manager.Instance.OpenScene("MatchScene");
    }

    public void OpenScene(string name)
    {
        Manager.Instance.OpenScene(name);
    }

    public void RestartScene()
    {
        Manager.Instance.RestartScene();
    }

    public void ThirdMode()
    {
        Manager.Instance.ThirdMode();
    }

    public void ExitFpsMode()
    {
        // Both are hidden at once, but Update sets them again on the next frame from the camera
        // mode.
        _controlUnitButton.SetActive(false);
        _controllingJoystickPrefab.SetActive(false);
        Manager.Instance.ExitFpsMode();
    }

    public void PickSpecial(int number)
    {
        Manager.Instance.PickSpecial(number);
    }

    public void FlyMode()
    {
        Manager.Instance.FlyMode();
    }

    /// <summary>
    /// This is used for buttons not toggles
    /// </summary>
    public void FlyMode(bool activate)
    {
        Manager.Instance.FlyMode(activate);
    }

    /// <summary>
    /// The amount is converted once and the same string goes to every gained-gold label, so 250
    /// shows "250" on each.
    /// </summary>
    public void GainedGold(int amount)
    {
        string amountText = amount.ToString();
        for (int i = 0; i < _gainedGoldTexts.Length; i++)
        {
            _gainedGoldTexts[i].text = amountText;
        }
    }

    public void ControlUnit()
    {
        Manager.Instance.ControlUnit();
    }

    public void Hitmark()
    {
        if (_hitmark)
        {
            _hitmark.SetTrigger(_hitmarkAnimHash);
        }
    }

    public void EnableClicks(bool enable)
    {
        Manager.Instance.EnableClicks(enable);
    }

    public void TutorialListener(TutorialManager.Tutorial tutorial)
    {
        Manager.Instance.TutorialListener(tutorial);
    }

    public void AddFinishedTutorial(TutorialManager.Tutorial tutorial)
    {
        SaveManager.Instance.AddFinishedTutorial(tutorial);
    }

    private void Update()
    {
        if (Manager.Instance.CameraMode == Manager.cameraMode.Fps || Manager.Instance.CameraMode == Manager.cameraMode.Tps)
        {
            // A controlled unit shows the joystick instead of the button. Without one, the button
            // appears only if unit controlling was enabled in Awake; otherwise both keep their
            // last state.
            if (Manager.Instance.ControlledUnit)
            {
                _controlUnitButton.SetActive(false);
                _controllingJoystickPrefab.SetActive(true);
            }
            else if (_unitControllingEnabled)
            {
                _controlUnitButton.SetActive(true);
                _controllingJoystickPrefab.SetActive(false);
            }

            _healthbar.gameObject.SetActive(true);
            // Both bars read percentages from the camera character every frame, so that character
            // has to exist in these modes.
            _healthbar.value = Manager.Instance.CameraCharacter.HealthPercent;

            _shootRate.gameObject.SetActive(true);
            _shootRate.value = Manager.Instance.CameraCharacter.Archer.ShootRatePercent;

            _crosshair.SetActive(true);
        }
        else
        {
            _controlUnitButton.SetActive(false);
            _controllingJoystickPrefab.SetActive(false);
            _healthbar.gameObject.SetActive(false);
            _shootRate.gameObject.SetActive(false);
            _crosshair.SetActive(false);
        }
    }
}
