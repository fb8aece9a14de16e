/*
 * When this object starts, inserts a serialized step into the current tutorial at a set position.
 * It skips the insert if no tutorial is current, or if _onlyAfterStarted is set and the tutorial
 * has not begun.
 */
using UnityEngine;

public class TutorialStep : MonoBehaviour
{
    [Tooltip("Add step only if the active tutorial has started")]
    [SerializeField]
    private bool _onlyAfterStarted = false;
    [SerializeField]
    private int _stepNumber = 0;
    [SerializeField]
    private TutorialManager.Tutorial.TargetType _step = null;

    private void Start()
    {
        if (TutorialManager.Instance.CurrentTutorial != null)
        {
            if (TutorialManager.Instance.CurrentTutorial.CurrentStep < 0 && _onlyAfterStarted) { return; }

            TutorialManager.Instance.CurrentTutorial.AddStepAt(_step, _stepNumber);
        }
    }
}
