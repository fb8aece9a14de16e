/*
 * On enable, points the shared TutorialButton at this step's element and at the step after it.
 */
using UnityEngine;

public class TutorialMask : MonoBehaviour
{
    public RectTransform Element;

    public TutorialButton MaskButton;

    public TutorialMask Next;

    protected void OnEnable()
    {
        MaskButton.Current = this;
        MaskButton.Next = Next;
    }
}
