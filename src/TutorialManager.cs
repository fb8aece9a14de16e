/*
 * Runs step-by-step tutorials over the UI: one TutorialManager holds serialized Tutorial records,
 * each a list of target steps, and moves and scales itself to highlight the current step through a
 * child TutorialTarget. Starting or continuing a tutorial sets the current index and calls into
 * that Tutorial, whose Next advances its step index, fires start, continue and finish events, and
 * hands each step back to SetTarget. Clicks on the overlay reach OnPointerClick here, which only
 * advances steps that have no target. Setup has to run before any tutorial call, and it is guarded
 * so repeated calls do nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TutorialManager : MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// Set in Setup, so Instance stays null until some manager's Setup has run; the last manager to
    /// run Setup wins.
    /// </summary>
    private static TutorialManager _instance;
    [SerializeField]
    private Tutorial[] _tutorials = null;
    private TutorialTarget _targetIndicator;
    [SerializeField]
    private Text _description = null;
    [SerializeField]
    private Image _foreground = null;
    private Sprite _originalForegroundImage;
    private Transform _transform;
    private RectTransform _rectTransform;
    private CanvasGroup _canvas;
    /// <summary>
    /// Index into _tutorials, -1 while no tutorial has been started, in which case CurrentTutorial
    /// returns null.
    /// </summary>
    private int _currentTutorialIndex = -1;
    private bool _ready;
    private bool _setup;
    [SerializeField]
    private UnityEvent _onNextStepNonExecutable = null;

    public static TutorialManager Instance { get { return _instance; } }
    public Tutorial CurrentTutorial { get { if (_currentTutorialIndex < 0) { return null; } return _tutorials[_currentTutorialIndex]; } }

    /// <summary>
    /// Position and Size move and scale this object's own transform; TutorialTarget drives them to
    /// follow the highlighted target.
    /// </summary>
    public Vector2 Position { get { return _transform.position; } set { _transform.position = value; } }
    public Vector2 Size { get { return _transform.localScale; } set { _transform.localScale = value; } }
    /// <summary>
    /// Activated toggles the whole overlay: interaction, raycast blocking and the description text
    /// follow the value, and alpha jumps between 1 and 0 with no fade. Reading it before Setup has
    /// found the CanvasGroup returns false.
    /// </summary>
    public bool Activated { get { if (!_canvas) { return false; } return _canvas.interactable; } set { _canvas.interactable = value; _canvas.blocksRaycasts = value; _description.enabled = value; if (value) { _canvas.alpha = 1; } else { _canvas.alpha = 0f; } } }
    public bool Ready { get { return _ready; } }
    public UnityEvent OnNextStepNonExecutable { get { return _onNextStepNonExecutable; } }

    private void Awake()
    {
        Setup();
    }

    public void Setup()
    {
        // The guard lets Awake, StartTutorial and ContinueTutorial all call Setup safely; only the
        // first call does any work.
        if (_setup) { return; }
        _setup = true;
        _instance = this;

        // If Setup is called on an inactive manager, activating it runs Awake, which calls Setup
        // again; _setup is already true by then, so that inner call returns at once.
        gameObject.SetActive(true);
        _transform = transform;
        _rectTransform = GetComponent<RectTransform>();
        _targetIndicator = GetComponentInChildren<TutorialTarget>();
        _canvas = GetComponent<CanvasGroup>();

        // The indicator needs the manager before any SetTarget call, because its glide and Update
        // read and write Position and Size through it.
        _targetIndicator.Setup(this);
        // The overlay starts hidden; a tutorial's Begin, Continue or Next switches it on.
        Activated = false;

        // Reparenting the description to this object's parent stops it from moving and scaling
        // with the overlay as Position and Size change.
        _description.transform.SetParent(_transform.parent);

        // Remembered so SetTarget can restore the sprite after a targetless step has cleared it.
        if (_foreground) { _originalForegroundImage = _foreground.sprite; }

        _ready = true;
    }

    /// <summary>
    /// Linear search by Id that returns the first match, or null when no tutorial has that Id.
    /// </summary>
    public Tutorial GetTutorialById(int tutorialId)
    {
        for (int i = 0; i < _tutorials.Length; i++)
        {
            var tutorial = _tutorials[i];
            if (tutorial.Id == tutorialId)
            {
                return tutorial;
            }
        }


        return null;
    }

    public Tutorial GetTutorialByIndex(int tutorialIndex)
    {
        return _tutorials[tutorialIndex];
    }

    /// <summary>
    /// The argument is used as an index into _tutorials, not as a Tutorial Id.
    /// </summary>
    public void StartTutorial(int id)
    {
        Setup();
        gameObject.SetActive(true);
        _currentTutorialIndex = id;
        CurrentTutorial.Begin();
    }

    public void ContinueTutorial(int id)
    {
        Setup();
        gameObject.SetActive(true);
        _currentTutorialIndex = id;
        // Continue keeps the tutorial's step index, so Next moves on from the step where it
        // stopped.
        CurrentTutorial.Continue();
    }

    /// <summary>
    /// A step with a target keeps the original foreground sprite; a step without one clears it, and
    /// TutorialTarget hides its own image as well.
    /// </summary>
    public void SetTarget(Tutorial.TargetType target)
    {
        if (target.Target)
        {
            _foreground.sprite = _originalForegroundImage;
        }
        else
        {
            _foreground.sprite = null;
        }
        // Passing true for center makes the indicator glide the overlay to the target before it
        // accepts clicks.
        _targetIndicator.SetTarget(target.Target, true, target.Size, target.Executable);
        _description.text = target.Description;

        // Each of the two description positions maps to a centred alignment at that edge of the
        // text box.
        if (target.TextPosition == Tutorial.TargetType.descriptionPosition.Bottom)
        {
            _description.alignment = TextAnchor.LowerCenter;
        }
        else if (target.TextPosition == Tutorial.TargetType.descriptionPosition.Top)
        {
            _description.alignment = TextAnchor.UpperCenter;
        }
    }

    /// <summary>
    /// Clicks on the overlay itself only advance steps that have no target; targeted steps advance
    /// through TutorialTarget clicks instead.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (!CurrentTutorial.CurrentTarget.Target)
        {
            CurrentTutorial.Next();
        }
    }

    /// <summary>
    /// A serialized tutorial definition plus its run state; _targetsIndex is runtime state only and
    /// starts at -1, meaning the tutorial has not begun.
    /// </summary>
    [System.Serializable]
    public class Tutorial
    {
        [SerializeField]
        private string _name;
        [RandomValue(6)]
        [SerializeField]
        private int _id;
        [SerializeField]
        private List<TargetType> _targets = null;
        [SerializeField]
        private TutorialEvent _onStart = null;
        [SerializeField]
        private TutorialEvent _onContinue = null;
        [SerializeField]
        private TutorialEvent _onFinish = null;

        /// <summary>
        /// -1 before the first step; after the last step, Next leaves it on the last valid index.
        /// </summary>
        private int _targetsIndex = -1;

        public int Id { get { return _id; } }
        public int CurrentStep { get { return _targetsIndex; } }
        /// <summary>
        /// Valid only once Next has moved the index to 0 or above.
        /// </summary>
        public TargetType CurrentTarget { get { return _targets[CurrentStep]; } }

        public void Begin()
        {
            TutorialManager.Instance.Activated = true;
            // Resetting to -1 makes the following Next fire _onStart and then show step 0.
            _targetsIndex = -1;
            Next();
        }

        public void Continue()
        {
            TutorialManager.Instance.Activated = true;

            Next();
        }

        public void AddStep(TargetType step)
        {
            _targets.Add(step);
        }

        /// <summary>
        /// Inserting at or before the current index shifts the steps: at index 2 of [A,B,C,D],
        /// inserting X at 1 gives [A,X,B,C,D], so the current step reads B and the next Next shows
        /// C again.
        /// </summary>
        public void AddStepAt(TargetType step, int number)
        {
            _targets.Insert(number, step);
        }

        /// <summary>
        /// The step lands right after the current one, so it is the next one Next shows; before the
        /// tutorial has begun it becomes step 0.
        /// </summary>
        public void AddNextStep(TargetType step)
        {
            _targets.Insert(_targetsIndex + 1, step);
        }

        public void AddLastStep(TargetType step)
        {
            _targets.Add(step);
        }

        public void Next()
        {
            // Does nothing until the manager has finished Setup.
            if (!TutorialManager.Instance.Ready) { return; }

            if (!TutorialManager.Instance.Activated)
            {
                TutorialManager.Instance.Activated = true;
            }

            // _onStart fires only on the move from -1 to step 0.
            if (_targetsIndex < 0)
            {
                _onStart.Invoke(this);
            }

            _targetsIndex++;
            // _onContinue fires on every advance, including the one that runs past the last step,
            // and before the finish check.
            _onContinue.Invoke(this);

            // Past the end, the index steps back so CurrentTarget stays valid, the overlay is
            // hidden and _onFinish fires. With three steps, the fourth Next sets the index to 3,
            // finds 3 >= 3, and leaves it at 2.
            if (_targetsIndex >= _targets.Count)
            {
                _targetsIndex--;

                TutorialManager.Instance.Activated = false;

                _onFinish.Invoke(this);
                return;
            }

            TutorialManager.Instance.SetTarget(_targets[_targetsIndex]);
        }


        /// <summary>
        /// One tutorial step: the object to highlight, where its text goes, the text, whether
        /// clicks are forwarded to the object, and the highlight scale.
        /// </summary>
        [System.Serializable]
        public class TargetType
        {
            [SelectionHistory]
            [SerializeField]
            private Transform _target;
            [SerializeField]
            private descriptionPosition _textPosition;
            [TextArea]
            [SerializeField]
            private string _description;
            [Tooltip("Fires the target events")]
            [SerializeField]
            private bool _executable = true;
            [SerializeField]
            private float _size = 1;

            public TargetType(Transform target, float size, string description, descriptionPosition textPosition, bool executable)
            {
                _target = target;
                _size = size;
                _description = description;
                _textPosition = textPosition;
                _executable = executable;
            }

            /// <summary>
            /// Replaces only the target; the size, text and flags stay as they were.
            /// </summary>
            public void SetNewTarget(Transform target)
            {
                _target = target;
            }

            public Transform Target { get { return _target; } }
            public float Size { get { return _size; } }
            public string Description { get { return _description; } }
            public descriptionPosition TextPosition { get { return _textPosition; } }
            public bool Executable { get { return _executable; } }

            public enum descriptionPosition
            {
                Bottom, Top
            }
        }

        /// <summary>
        /// A UnityEvent that passes the Tutorial along, so listeners that take a Tutorial, such as
        /// UIManager.TutorialListener, can be bound to it.
        /// </summary>
        [System.Serializable]
        public class TutorialEvent : UnityEvent<Tutorial>
        {

        }
    }
}
