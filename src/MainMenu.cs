/*
 * Runs the main menu scene as a singleton. Awake opens the default panels, initializes ads and
 * hides the tutorial. Start applies frame rate and resolution, builds the level list through
 * LevelsUI, and reads and then resets the static match setup left by the previous scene to choose
 * which panel to reopen; it also builds the flag buttons and handles the first launch. Panels
 * switch through a history list: callers either set NextPanel, or call HomePanel or PreviousPanel,
 * which close the current panel and leave a flag for the next OpenNextPanel call to act on. Flag,
 * team colour and volumes are saved through SaveManager, and all sounds share one AudioSource.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Advertisements;

// Managers the whole front end for the game
public class MainMenu : MonoBehaviour
{
    // Singleton
    private static MainMenu _instance;
    /// <summary>
    /// Assigned in Awake; reading it before then returns null.
    /// </summary>
    public static MainMenu Instance { get { return _instance; } }

    // Resolution
    public static bool _resolutionSet = false;
    /// <summary>
    /// Static so that the first screen resolution seen survives scene reloads.
    /// </summary>
    public static Resolution _originalResolution;

    // Panel management
    [SerializeField] [Header("Panels")] private UIPanel _gameTitle;
    private UIPanel _currentPanel;
    private UIPanel _nextPanel;
    /// <summary>
    /// The panels opened before the current one, oldest first. Index 0 is the panel HomePanel
    /// returns to.
    /// </summary>
    private List<UIPanel> _panelHistory = new List<UIPanel>();

    [SerializeField] private UIPanel _levelsModePanel;
    [SerializeField] private UIPanel _customMatchPanel;
    [SerializeField] private UIPanel _levelFormationPanel;

    // Flag
    [SerializeField] private Button _currentFlag;
    [SerializeField] private GameObject _flagsPanel;
    [SerializeField] private FlagButton _flagTemplate;
    [SerializeField] private Image _currentTeamColor;

    [SerializeField] private RentPanel _rentPanel;

    [Header("Levels")]
    [SerializeField] private Sprite _unlockedLevelIcon;
    [SerializeField] private Sprite _nextLevelIcon;
    [SerializeField] private Sprite _lockedLevelIcon;
    [SerializeField] private TypedText _enemyNames;
    [SerializeField] private Text[] _levelNameTexts;
    [SerializeField] private LevelsUI _levelsUI;

    [Header("Messaging")]
    [SerializeField] private GameObject _messageContainer;
    [SerializeField] private Text _messageText;

    [SerializeField] private StatInfo _statInfoPopup;

    [Header("Audio")]
    [SerializeField] private AudioClip _UISound;
    [SerializeField] private AudioClip _unitSlotSound;
    [SerializeField] private AudioClip _purchaseSound;

    private AudioSource _audio;

    [Header("Effects")]
    [SerializeField] private Animator _courtains;
    [SerializeField] private GameObject[] _showOnFirstTime;

    [SerializeField] private Shop _shop;

    // scriptable objects for DATA
    [SerializeField] private GameDatabase _database;
    [SerializeField] private GameSetup _setup;

    [SerializeField] private DebugMenu _debugMenu;
    [SerializeField] private MultiplayerMenu _multiplayerMenu;

    public RentPanel RentPanel { get { return _rentPanel; } }
    public StatInfo StatInfoPopup { get { return _statInfoPopup; } }

    public UIPanel NextPanel
    {
        get { return _nextPanel; }
        set { _nextPanel = value; }
    }

    public UIPanel CurrentPanel { get { return _currentPanel; } }

    public Sprite UnlockedLevelIcon { get { return _unlockedLevelIcon; } }
    public Sprite NextLevelIcon { get { return _nextLevelIcon; } }
    public Sprite LockedLevelIcon { get { return _lockedLevelIcon; } }

    public GameDatabase Database { get { return _database; } }
    public GameSetup Setup { get { return _setup; } }

    private TutorialManager _tutorial;
    public TutorialManager Tutorial { get { return _tutorial; } }

    /// <summary>
    /// Set by HomePanel or PreviousPanel, and cleared by the OpenNextPanel call that acts on them.
    /// </summary>
    private bool _goBack;
    private bool _goHome;
    private Vector2 _previousCursor;

    public delegate void d_cursormove(float amount);
    public d_cursormove OnCursorMove;

    private void Awake()
    {
        _instance = this;

        if (!Advertisement.isInitialized)
        {
            Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID");
        }

        _audio = GetComponent<AudioSource>();

        UIPanel[] panels = GetComponentsInChildren<UIPanel>(true);

        foreach (UIPanel panel in panels)
        {
            // Each default panel is opened through OpenNextPanel, so if there are several, the
            // earlier ones end up in the history.
            if (panel.OpenByDefault)
            {
                _nextPanel = panel;
                OpenNextPanel();
            }
            else
            {
                panel.gameObject.SetActive(false);
            }
        }

        if (_setup.EnableIngameDebugMenu && _debugMenu)
        {
            Instantiate(_debugMenu);
        }

        // FindObjectOfType finds active objects only, so the tutorial manager has to start active.
        // It is then hidden until a tutorial starts.
        _tutorial = FindObjectOfType<TutorialManager>();
        _tutorial.gameObject.SetActive(false);
    }

    private void Start()
    {
        // framerate
        if (_setup.EnableIngameDebugMenu)
        {
            Application.targetFrameRate = DebugMenu.Options.Framerate;
        }
        else
        {
            Application.targetFrameRate = Setup.FrameRate;
        }

        // set resolution mode, use resolution to derive SF
        if (!_resolutionSet)
        {
            // Recorded once per run, so later visits to this scene scale from the device's
            // original resolution rather than from an already reduced one.
            _resolutionSet = true;
            _originalResolution = Screen.currentResolution;
        }
        SetResolution(1);

        // Restores normal speed, because LoadingScreen sets Time.timeScale to 0.
        Time.timeScale = 1f;

        int lastLevel = SaveManager.Instance.Data.Level;
        LevelButton next = null;

        // The previous scene leaves its settings in the static Match. A copy is kept for the
        // routing below, and Match is reset so a fresh setup gets built.
        var matchCopy = GameDatabase.Match;
        GameDatabase.Match = new GameDatabase.MatchSetup();

        if (_levelsUI)
        {
            // Called here so its buttons exist before Levels is indexed; LevelsUI.Setup returns
            // early if it has already run.
            _levelsUI.Setup();
        }

        // lastLevel indexes the next unplayed level. After the last level there is no next button.
        if (_levelsUI && lastLevel < _levelsUI.Levels.Count)
        {
            next = _levelsUI.Levels[lastLevel];
        }

        if (matchCopy != null)
        {
            if (matchCopy.MenuMode == GameDatabase.MatchSetup.menuMode.Levels || matchCopy.MenuMode == GameDatabase.MatchSetup.menuMode.NextLevel)
            {
                LevelsPanelMode();

                if (matchCopy.MenuMode == GameDatabase.MatchSetup.menuMode.NextLevel && next)
                {
                    // Invokes the button's click as if the player had pressed the next unplayed
                    // level.
                    next.GetComponent<Button>().onClick.Invoke();
                }
            }
            else if (matchCopy.MenuMode == GameDatabase.MatchSetup.menuMode.RematchCustom)
            {
                // set custom level data
                GridUI.Instance.SetSceneCustom(matchCopy.Scene);
                CustomPanelMode();
                GridUI.Instance.SetupCustom(false);
            }
            else if (matchCopy.MenuMode == GameDatabase.MatchSetup.menuMode.RematchLevel)
            {
                // set custom level data
                _levelsUI.Levels[matchCopy.Level].Press();
                GridFormationLevelMode();
            }
            else if (matchCopy.MenuMode == GameDatabase.MatchSetup.menuMode.Multiplayer)
            {
                _multiplayerMenu.gameObject.SetActive(true);
            }
        }

        // flags
        Transform spawnParent = _flagTemplate.transform.parent;
        // Creates one button per database flag, cloned next to the template, which is hidden
        // afterwards.
        for (int i = 0; i < Database.Flags.Length; i++)
        {
            FlagButton flag = Instantiate<FlagButton>(_flagTemplate, spawnParent);
            flag.Setup(i, Database.Flags[i]);
        }
        _flagTemplate.gameObject.SetActive(false);

        if (!SaveManager.Instance.Data.NoFirstTime)
        {
            // First launch: opens the flag choice, sets both volumes to 0.8, shows the first-time
            // objects and starts the social login.
            _currentFlag.onClick.Invoke();
            SaveManager.Instance.SetMusic(0.8f);
            SaveManager.Instance.SetSfx(0.8f);
            SaveManager.Instance.UpdateUI();
            for (int i = 0; i < _showOnFirstTime.Length; i++)
            {
                _showOnFirstTime[i].SetActive(true);
            }
            SocialManager.Instance.Login();
        }
        else
        {
            _currentFlag.image.sprite = Database.Flags[SaveManager.Instance.Data.Flag];
            _currentTeamColor.color = SaveManager.Instance.Data.TeamColor;
            for (int i = 0; i < _showOnFirstTime.Length; i++)
            {
                _showOnFirstTime[i].SetActive(false);
            }
        }

        if (!SaveManager.Instance.Data.NoFirstTime)
        {
            // Saved after the first-launch work above, so that branch runs on one launch only.
            SaveManager.Instance.Data.NoFirstTime = true;
            SaveManager.Instance.SetFirstTime();
        }

        if (_shop)
        {
            _shop.InitShop();
        }

        _messageContainer.SetActive(false);
        _statInfoPopup.Hide();

        // Awake already instantiated the debug menu when it is enabled; this second copy destroys
        // itself in DebugMenu.Awake.
        if (_setup.EnableIngameDebugMenu && _debugMenu)
        {
            Instantiate(_debugMenu);
        }

        // Keeps the flag sprite in sync when the saved data changes elsewhere.
        SaveManager.Instance.OnDataChange += OnDataChange;
    }

    public void ReloadScene()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    public void StartTutorial(bool forced = false)
    {
        // Unless forced is set, tutorial 0 starts only on a first launch.
        if (forced || !SaveManager.Instance.Data.NoFirstTime)
        {
            _tutorial.StartTutorial(0);
        }
    }

    public void StartTutorial(int id)
    {
        // id is an index here; SaveManager tracks completion by the tutorial's own Id.
        int tId = TutorialManager.Instance.GetTutorialByIndex(id).Id;
        bool finished = SaveManager.Instance.TutorialIsFinished(tId);
        if (!finished)
        {
            _tutorial.StartTutorial(id);
        }
    }

    public void ContinueTutorial(int id)
    {
        int tId = TutorialManager.Instance.GetTutorialByIndex(id).Id;
        bool finished = SaveManager.Instance.TutorialIsFinished(tId);
        if (!finished)
        {
            _tutorial.ContinueTutorial(id);
        }
    }

    public void SetResolution(int mode)
    {
        Resolution resolution = _originalResolution;
        float scaleFactor = 1;

        if (_setup.EnableIngameDebugMenu)
        {
            scaleFactor = DebugMenu.Options.Resolution;
        }
        else
        {
            scaleFactor = Setup.Resolution;
        }

        // The casts truncate. At scale 0.5, a 1920 x 1080 original becomes 960 x 540, always in
        // full screen.
        resolution.width = (int)(_originalResolution.width * scaleFactor);
        resolution.height = (int)(_originalResolution.height * scaleFactor);
        Screen.SetResolution(resolution.width, resolution.height, true);
    }

    private IEnumerator DelayedRefresh()
    {
        yield return new WaitForSeconds(1f);
        GridUI.Instance.Refresh();
        GridUI.Instance.RefreshSlots();
    }

    public void ShowMessage(string message)
    {
        _messageContainer.SetActive(true);
        _messageText.text = message;
    }

    public void OpenRentPanel(GridSlot unit, ShopButton shopbutton)
    {
        if (_rentPanel)
        {
            _rentPanel.gameObject.SetActive(true);
            _rentPanel.Show(unit, shopbutton);
        }
    }

    public void PlaySound(AudioClip audio)
    {
        if (_audio && audio)
        {
            _audio.clip = audio;
            _audio.Play();
        }
    }

    public void PlayUI()
    {
        PlaySound(_UISound);
    }

    public void PlayUnitSlot()
    {
        PlaySound(_unitSlotSound);
    }

    public void PlayPurchase()
    {
        PlaySound(_purchaseSound);
    }

    public void SetFlag(int flag)
    {
        Sprite sprite = Database.Flags[flag];
        _currentFlag.image.sprite = sprite;
        SaveManager.Instance.Data.Flag = flag;
        SaveManager.Instance.Save();

        // The sprite's pixels are copied into a texture of the sprite's own size, so only its
        // rectangle is averaged and not the whole source texture. GetPixels needs the source
        // texture to be readable.
        Texture2D texture = new Texture2D((int)sprite.rect.width, (int)sprite.rect.height);
        var pixels = sprite.texture.GetPixels((int)sprite.textureRect.x, (int)sprite.textureRect.y, (int)sprite.textureRect.width, (int)sprite.textureRect.height);
        texture.SetPixels(pixels);
        texture.Apply();
        Color32 averageColor = AverageColorFromTexture(texture);
        Destroy(texture);
        // AverageColorFromTexture returns alpha 0, so alpha is set to fully opaque here.
        averageColor.a = 255;
        SetTeamColor(averageColor);
    }

    public void SetTeamColor(Color color)
    {
        _currentTeamColor.color = color;
        SaveManager.Instance.Data.TeamColor = color;
        SaveManager.Instance.Save();
    }

    private Color32 AverageColorFromTexture(Texture2D tex)
    {
        Color32[] texColors = tex.GetPixels32();

        int total = texColors.Length;

        float r = 0;
        float g = 0;
        float b = 0;

        for (int i = 0; i < total; i++)
        {
            // Channels are summed as floats and divided by the pixel count, and the result is
            // truncated to a byte; for example, reds of 10 and 11 average to 10.
            r += texColors[i].r;
            g += texColors[i].g;
            b += texColors[i].b;
        }

        return new Color32((byte)(r / total), (byte)(g / total), (byte)(b / total), 0);
    }

    private void LevelsPanelMode()
    {
        _nextPanel = _levelsModePanel;
        OpenNextPanel();
    }

    private void CustomPanelMode()
    {
        _nextPanel = _customMatchPanel;
        OpenNextPanel();
    }

    private void GridFormationLevelMode()
    {
        _nextPanel = _levelFormationPanel;
        OpenNextPanel();
    }

    public void HomePanel()
    {
        if (_panelHistory.Count > 0)
        {
            // The panel is only closed here; the return home happens on the next OpenNextPanel
            // call.
            _goHome = true;
            _currentPanel.Close();
        }
    }

    public void PreviousPanel()
    {
        if (_panelHistory.Count > 0)
        {
            _goBack = true;
            _currentPanel.Close();
        }
    }

    public void OpenNextPanel()
    {
        if (_goHome)
        {
            // Opens the first history entry and clears the whole history.
            UIPanel panel = _panelHistory[0];
            _panelHistory.Clear();
            panel.Open();
            _currentPanel = panel;
            _goHome = false;
        }
        else if (_goBack)
        {
            // Pops the most recent history entry.
            UIPanel panel = _panelHistory[_panelHistory.Count - 1];
            _panelHistory.Remove(panel);
            panel.Open();
            _currentPanel = panel;
            _goBack = false;
        }
        else if (_nextPanel)
        {
            // Pushes the current panel so PreviousPanel can return to it, then uses up _nextPanel.
            if (_currentPanel)
            {
                _panelHistory.Add(_currentPanel);
            }
            _nextPanel.Open();
            _currentPanel = _nextPanel;
            _nextPanel = null;
        }
    }

    public void SetLevelName(string name)
    {
        for (int i = 0; i < _levelNameTexts.Length; i++)
        {
            _levelNameTexts[i].text = name;
        }
    }

    public void SetEnemyNames(Dictionary<string, int> units)
    {
        // Builds a comma-separated list of counts and unit names, making names plural when the
        // count is above 1. For example, 3 Archer and 2 Swordsman give "3 Archers, 2 Swordsmen".
        string text = string.Empty;
        int j = 0;
        foreach (KeyValuePair<string, int> unit in units)
        {
            j++;
            text += unit.Value.ToString() + " " + unit.Key;
            if (unit.Value > 1)
            {
                if (unit.Key.EndsWith("man"))
                {
                    // Drops the last three characters, which are the "man" just appended.
                    text = text.Substring(0, text.Length - 3) + "men";
                }
                else
                {
                    text += "s";
                }
            }
            // No separator is added after the last entry.
            if (j < units.Count) { text += ", "; }
        }
        _enemyNames.Type(text);
    }

    private void CheckCursor()
    {
        Vector2 position = Input.mousePosition;
        if (position != _previousCursor)
        {
            if (OnCursorMove != null)
            {
                // Reports how far the pointer moved since the last check in which its position
                // changed.
                float difference = (position - _previousCursor).magnitude;
                OnCursorMove(difference);
            }

            _previousCursor = position;
        }
    }

    private void Update()
    {
        if (Shop.Instance)
        {
            // Polled every frame while a shop exists.
            Shop.Instance.CheckAdButtons();
        }
    }

    private IEnumerator UnloadAssets()
    {
        AsyncOperation ao = Resources.UnloadUnusedAssets();
        int count = 0;
        while (!ao.isDone)
        {
            yield return null;
            count++;
        }

        // Logs how many frames the unload took.
        Debug.Log("Done unloading assets. Took frames: " + count);
    }

    private void OnDataChange()
    {
        _currentFlag.image.sprite = Database.Flags[SaveManager.Instance.Data.Flag];
    }
}
