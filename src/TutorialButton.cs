/*
 * Moves and sizes its parent rectangle onto the current tutorial step's element every frame. A
 * left click released inside it starts a 0.1 s delay. When the delay ends, the current mask is
 * hidden and the next, if any, is shown, and that mask's OnEnable rebinds Current and Next.
 */
using UnityEngine.UI;
using UnityEngine;

public class TutorialButton : MonoBehaviour
{
    public TutorialMask Current;
    public TutorialMask Next;

    private RectTransform parentTransform;
    private float delayTimer = 0;

    protected void Awake()
    {
        this.parentTransform = (RectTransform)this.transform.parent;
    }

    protected void Update()
    {
        // While the delay runs, tracking and clicks are ignored.
        if (this.delayTimer > 0)
        {
            this.delayTimer -= Time.deltaTime;
            if (this.delayTimer <= 0)
            {
                this.Current.gameObject.SetActive(false);
                if (this.Next != null)
                {
                    this.Next.gameObject.SetActive(true);
                }
            }
            return;
        }

        if (this.Current == null)
        {
            return;
        }

        this.parentTransform.position = this.Current.Element.position;
        this.parentTransform.sizeDelta = new Vector2(this.Current.Element.rect.width, this.Current.Element.rect.height);
        if (Input.GetMouseButtonUp(0) && RectTransformUtility.RectangleContainsScreenPoint(this.parentTransform, Input.mousePosition, Camera.main))
        {
            this.delayTimer = 0.1f;
        }
    }
}
