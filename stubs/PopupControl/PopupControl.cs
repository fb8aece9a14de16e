// Stand-in for PopupControl: the pop-in animation of a panel is a renderer concern, so Open only
// makes sure the panel is shown.
using UnityEngine;

public class PopupControl : MonoBehaviour
{
    public void Open()
    {
        gameObject.SetActive(true);
    }
}
