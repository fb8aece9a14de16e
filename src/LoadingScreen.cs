/*
 * Shows a loading screen while the match scene loads additively. The screen has a smoothed
 * progress bar, a LOADING label with cycling dots, and a background image and hint taken from the
 * game database. Start freezes game time and starts LoadLevel, which passes load progress to
 * SetProgress, and Update eases the bar toward that value using unscaled time. Once progress
 * reaches 1, Play either waits for the other player through PhotonManager or goes straight to
 * clean. clean unloads the background sprite, destroys the screen and starts the game.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingScreen : MonoBehaviour
{
    private Canvas _parent;
    private float _currentProgress = 0;
    private float _startProgressTime;
    /// <summary>
    /// The latest reported progress. It starts at -1 so that SetProgress(0) in Start is accepted.
    /// </summary>
    private float _progress = -1;

    [SerializeField] private Slider _loadingSlider;
    [SerializeField] private Image _progressImage;
    [SerializeField] private Image _backgroundImage;

    [Header("UI")]
    [SerializeField] private float _progressSpeed = 0.2f;
    [SerializeField] private Text _hitText;
    [SerializeField] private Text _loadingText;

    [SerializeField] private Text _tapText;
    [SerializeField] private Text _waitingText;

    [Header("Customize")]

    [SerializeField] private float _loadingTextDotsTime;
    private float _currentDotTime;
    private const string _loadingString = "LOADING";
    private const int _maxDots = 5;
    /// <summary>
    /// Cycles from -1 to _maxDots; the label shows _currentDots + 1 dots.
    /// </summary>
    private float _currentDots = -1;

    [SerializeField] private Gradient _progressColors;
    [SerializeField] [Space] private GameDatabase _database;

    private void Awake()
    {
        _parent = GetComponentInParent<Canvas>();
    }

    private void Start()
    {
        // Game time is frozen while loading, so every timer here uses unscaled time.
        Time.timeScale = 0;
        SetProgress(0);
        _loadingText.text = _loadingString;
        _currentDotTime = _loadingTextDotsTime;

        Sprite image = Resources.Load<Sprite>(_database.GetLoadingImage);
        _backgroundImage.sprite = image;
        _hitText.text = _database.GetLoadingHint;
        _loadingText.enabled = true;
        _tapText.enabled = false;
        _waitingText.enabled = false;

        StartCoroutine(LoadLevel());
    }

    private System.Collections.IEnumerator LoadLevel()
    {
        float start = Time.unscaledTime;
        // Waits a fixed two seconds before the load begins.
        while (Time.unscaledTime - start < 2)
        {
            yield return null;
        }

        AsyncOperation load = SceneManager.LoadSceneAsync(GameDatabase.Match.Scene, LoadSceneMode.Additive);
        load.allowSceneActivation = true;

        while (!load.isDone)
        {
            SetProgress(load.progress);
            yield return new WaitForEndOfFrame();
        }

        // Makes the newly loaded scene the active scene, which is where new GameObjects are
        // created from now on.
        SceneManager.SetActiveScene(SceneManager.GetSceneByName(GameDatabase.Match.Scene));
    }

    /// <summary>
    /// Call when your done activating GO inside the scene
    /// </summary>
    public void Play()
    {
        // Does nothing until progress has reached 1.
        if (_progress < 1) { return; }

        // multiplayer
        if (GameDatabase.Match.Level == -2 && PhotonNetwork.room.PlayerCount > 1)
        {
            // GO TO WAITING
            _tapText.enabled = false;
            _waitingText.enabled = true;
            // If the other player disconnects, this is handled the same way as both players having
            // loaded, so this side does not keep waiting.
            PhotonManager.Instance.onLoadedByBoth += Instance_onLoadedByBoth;
            PhotonManager.Instance.onOtherDisconnected += Instance_onLoadedByBoth;
            PhotonManager.Instance.LoadComplete();
        }
        else // scene loaded
        {
            StartCoroutine(clean());
        }
    }

    private void Instance_onLoadedByBoth()
    {
        StartCoroutine(clean());

        // Unsubscribes from both events so a later event cannot start clean a second time.
        PhotonManager.Instance.onLoadedByBoth -= Instance_onLoadedByBoth;
        PhotonManager.Instance.onOtherDisconnected -= Instance_onLoadedByBoth;
    }

    private System.Collections.IEnumerator clean()
    {
        // This sprite was loaded through Resources.Load in Start, so it is released before the
        // screen is destroyed.
        Resources.UnloadAsset(_backgroundImage.sprite);

        yield return new WaitForEndOfFrame();
        Destroy(this.gameObject);
        Manager.Instance.startGame();
    }

    /// <summary>
    /// Progress from 0 to 1
    /// </summary>
    /// <param name="progress"></param>
    public void SetProgress(float progress)
    {
        // don't go back
        if (progress <= _progress) { return; }

        // Restarts the easing clock so Update eases from the value currently shown toward the new
        // target.
        _startProgressTime = Time.unscaledTime;
        _progress = progress;
    }

    private void SetDots()
    {
        // Trace: -1 shows no dots, 0 shows one, and so on up to 5, which shows six. The step after
        // 5 wraps back to -1.
        _currentDots += 1f;
        if (_currentDots > _maxDots)
        {
            _currentDots = -1;
        }

        string dots = string.Empty;
        for (int i = 0; i < _currentDots + 1; i++)
        {
            dots += ".";
        }

        _loadingText.text = _loadingString + dots;
    }

    public void Remove()
    {
    }

    private void Update()
    {
        if (_progress < 1)
        {
            _currentDotTime -= Time.unscaledDeltaTime;

            // Dots advance once every _loadingTextDotsTime seconds, and only while loading is in
            // progress.
            if (_currentDotTime <= 0)
            {
                _currentDotTime = _loadingTextDotsTime;
                SetDots();
            }
        }
        else if (_loadingText.enabled) // done
        {
            // Runs once when loading completes, replacing the label with the tap prompt.
            _loadingText.enabled = false;
            _tapText.enabled = true;
        }

        // The lerp factor grows with the time since the last new target. With _progressSpeed at
        // 0.2, the bar reaches the target 5 seconds after the last change.
        _currentProgress = Mathf.Lerp(_currentProgress, _progress, (Time.unscaledTime - _startProgressTime) * _progressSpeed);
        _loadingSlider.value = _currentProgress;
        _progressImage.color = _progressColors.Evaluate(_currentProgress);
    }
}
