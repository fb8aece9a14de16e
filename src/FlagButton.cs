/*
 * Shows a flag icon on its UI Image and, when pressed, passes its stored id to MainMenu.SetFlag.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class FlagButton : MonoBehaviour
{
    private int _id;

    private Sprite _icon;

    public void Setup(int id, Sprite icon)
    {
        _id = id;
        _icon = icon;
        GetComponent<UnityEngine.UI.Image>().sprite = icon;
    }

    public void Press()
    {
        MainMenu.Instance.SetFlag(_id);
    }
}
