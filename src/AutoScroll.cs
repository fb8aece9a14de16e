/*
 * Each time it is enabled, this centres the ScrollRect on the same object and gives it a very
 * large vertical velocity.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutoScroll : MonoBehaviour {

    private ScrollRect _scroll;
    /// <summary>
    /// The ScrollRect is looked up on first use and cached. Unity's null check also fetches it
    /// again if the cached one was destroyed.
    /// </summary>
    private ScrollRect Scroll
    {
        get
        {
            if (!_scroll)
            {
                _scroll = GetComponent<ScrollRect>();
            }
            return _scroll;
        }
    }

    private void OnEnable()
    {
        Scroll.normalizedPosition = Vector2.one * 0.5f;
        Scroll.velocity = Vector2.up * -1000000;
    }
}
