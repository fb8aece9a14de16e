/*
 * Builds the paged level-select screen. Setup clones a page template and a level-button template
 * once for each database level, putting up to _levelsPerPage buttons on each page, and then asks
 * PageNavigator to build matching indicator slots. SetActiveLevel configures every button from the
 * level database and the saved highest level, and it runs again each time the screen is
 * re-enabled. SwitchPage slides the parent of all pages sideways by the spacing measured between
 * the first two pages. When the slide ends, Refresh updates the back/next buttons and the page
 * indicator. _currentPage, _pages and _transitioning are shared across these steps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelsUI : MonoBehaviour
{
    [SerializeField] private LevelButton _levelButtonTemplate;
    [SerializeField] private RectTransform _pageTemplate;

    private RectTransform _pagesParent;
    [SerializeField] private int _levelsPerPage;
    /// <summary>
    /// Makes Setup run only once, and lets OnEnable skip its work until pages and buttons exist.
    /// </summary>
    private bool _setup;

    [SerializeField] private float _transitionSpeed = 1;
    private CanvasGroup _canvas;
    private List<RectTransform> _pages = new List<RectTransform>();
    [SerializeField] private PageNavigator _pageNavi;

    /// <summary>
    /// The level buttons across all pages
    /// </summary>
    private List<LevelButton> _levels = new List<LevelButton>();

    public System.Collections.ObjectModel.ReadOnlyCollection<LevelButton> Levels
    {
        get { return _levels.AsReadOnly(); }
    }

    /// <summary>
    /// The distance between two neighbouring pages, measured from the first two. It stays 0 when
    /// there are fewer than two pages.
    /// </summary>
    private float _pagesDistance;
    /// <summary>
    /// True while a slide is running; SwitchPage ignores requests during that time.
    /// </summary>
    private bool _transitioning;
    private int _currentPage;

    [SerializeField] private GameObject _backButton;
    [SerializeField] private GameObject _nextButton;

    [Header("Tutorial")]
    [SerializeField] private int _tutorialId;
    [SerializeField] private TutorialManager.Tutorial.TargetType _tutorialStep;

    /// <summary>
    /// Setup runs before Refresh so that _pages is filled when the next/back buttons and the page
    /// indicator are worked out. OnEnable may have run before Setup, so the page spacing is measured
    /// here too.
    /// </summary>
    private void Start()
    {
        Setup();
        Refresh();
        StartCoroutine(measureDistances());
    }

    private void OnEnable()
    {
        if (_setup)
        {
            // Buttons are reconfigured on every re-enable so they match the saved level, which may
            // have changed while the screen was hidden.
            StartCoroutine(measureDistances());
            SetActiveLevel();
        }
    }

    private void Refresh()
    {
        // On the last page the next button is hidden. With no pages at all, 0 >= -1 is also true,
        // so it is hidden then too.
        if (_nextButton)
        {
            if (_currentPage >= _pages.Count - 1)
            {
                _nextButton.SetActive(false);
            }
            else
            {
                _nextButton.SetActive(true);
            }
        }

        if (_backButton)
        {
            if (_currentPage <= 0)
            {
                _backButton.SetActive(false);
            }
            else
            {
                _backButton.SetActive(true);
            }
        }

        if (_pageNavi)
        {
            _pageNavi.SwitchPage(_currentPage);
        }
    }

    /// <summary>
    /// Populate pages
    /// </summary>
    public void Setup()
    {
        // Later calls return at once, so both MainMenu.Start and this object's Start can call
        // Setup.
        if (_setup) { return; }
        _setup = true;

        _canvas = GetComponentInChildren<CanvasGroup>();

        int n = MainMenu.Instance.Database.Levels.Length;
        int counter = 0;

        RectTransform currentPage = null;
        // Pages are cloned as siblings of the template, so this parent is the object
        // transitionPage moves.
        _pagesParent = _pageTemplate.parent.GetComponent<RectTransform>();

        // Both templates are hidden so that only the clones show; each clone is switched on
        // explicitly.
        _levelButtonTemplate.gameObject.SetActive(false);
        _pageTemplate.gameObject.SetActive(false);

        // counter holds the free slots left on the current page. With 10 levels and 4 per page,
        // new pages open at i = 0, 4 and 8 and hold 4, 4 and 2 buttons. If _levelsPerPage is 0 or
        // less, every level gets its own page.
        for (int i = 0; i < n; i++)
        {
            if (counter <= 0) // pick next page	
            {
                currentPage = Instantiate<RectTransform>(_pageTemplate, _pagesParent);
                counter = _levelsPerPage;
                currentPage.gameObject.SetActive(true);
                _pages.Add(currentPage);
            }
            counter--;

            LevelButton newLevel = Instantiate<LevelButton>(_levelButtonTemplate, currentPage);

            newLevel.gameObject.SetActive(true);
            _levels.Add(newLevel);
        }

        if (_pageNavi)
        {
            _pageNavi.Setup(_pages.Count);
        }

        // The buttons have to exist before this call, because SetActiveLevel indexes _levels.
        SetActiveLevel();

        // tutorial
        if (!SaveManager.Instance.TutorialIsFinished(_tutorialId))
        {
            // While this tutorial is unfinished, the first level button becomes the target of a
            // step inserted at position 0.
            _tutorialStep.SetNewTarget(_levels[0].transform);
            TutorialManager.Instance.GetTutorialById(_tutorialId).AddStepAt(_tutorialStep, 0);
        }
    }

    /// <summary>
    /// Set active levels
    /// </summary>
    private void SetActiveLevel()
    {
        int highest = SaveManager.Instance.Data.Level;
        int n = MainMenu.Instance.Database.Levels.Length;
        // Button i is paired with database level i. This holds because Setup created one button
        // per level, in the same order.
        for (int i = 0; i < _levels.Count; i++)
        {
            LevelButton button = _levels[i];
            int costLimit = MainMenu.Instance.Database.Levels[i].PlayerCostLimit;
            string sceneName = MainMenu.Instance.Database.Levels[i].Scene.ToString();
            button.Setup(i, highest, costLimit, sceneName);
        }
    }

    private IEnumerator measureDistances()
    {
        // Waits for the end of the frame so the newly placed pages have their anchored positions
        // before they are read.
        yield return new WaitForEndOfFrame();
        if (_pages.Count > 1)
        {
            _pagesDistance = (_pages[0].anchoredPosition - _pages[1].anchoredPosition).magnitude;
        }
    }

    /// <summary>
    /// Switch pages with an animation.
    /// </summary>
    public void SwitchPage(bool next)
    {
        // Refuses to move past either end or during a slide, which keeps _currentPage between 0
        // and the page count minus 1.
        if ((next && _currentPage >= _pages.Count - 1) || (!next && _currentPage == 0) || _transitioning) { return; }

        RectTransform page = _pages[_currentPage];
        RectTransform newPage = null;

        if (next)
        {
            _currentPage += 1;
            newPage = _pages[_currentPage];
        }
        else
        {
            _currentPage -= 1;
            newPage = _pages[_currentPage];
        }

        // _currentPage is already updated at this point, but Refresh runs only when the slide
        // finishes.
        StartCoroutine(transitionPage(next));
    }

    private IEnumerator transitionPage(bool forward)
    {
        if (_canvas)
        {
            // Input is blocked for the whole slide so no button can be pressed while pages are
            // moving.
            _canvas.blocksRaycasts = false;
            _canvas.interactable = false;
        }

        _transitioning = true;
        float time = 0;
        float totalTime = _pagesDistance / _transitionSpeed;
        int direction = 1;
        if (!forward) { direction = -1; }
        Vector2 start = _pagesParent.anchoredPosition;
        // Moving forward shifts the pages left by one spacing; moving backward shifts them right.
        Vector2 end = _pagesParent.anchoredPosition + Vector2.left * _pagesDistance * direction;

        while (_pagesParent.anchoredPosition != end)
        {
            // Lerp clamps its factor at 1, so the slide lasts 1 / _transitionSpeed seconds
            // whatever the distance; at speed 2 it takes 0.5 s. Using unscaled time keeps the
            // slide moving when Time.timeScale is 0.
            time += Time.unscaledDeltaTime * _transitionSpeed;
            _pagesParent.anchoredPosition = Vector2.Lerp(start, end, time);
            yield return null;
        }

        _transitioning = false;

        Refresh();

        if (_canvas)
        {
            _canvas.blocksRaycasts = true;
            _canvas.interactable = true;
        }
    }
}
