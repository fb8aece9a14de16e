/*
 * When enabled, tells GridUI whether this is the custom match panel, resets the toggle group so
 * only the chosen toggle is on, and refreshes the unit list at category 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class MatchMenuPanel : MonoBehaviour
{
    public Toggle toggle;
    public ToggleGroup toggleGroup;
    public GridUI gridUI;
    public bool isCustom;

    private void OnEnable()
    {
        // Does nothing until MainMenu has assigned its instance.
        if (MainMenu.Instance == null)
        {
            return;
        }

        GridUI.Instance.IsCustomMatchOpen = isCustom;
        // untick all
        Toggle[] toggles = toggleGroup.GetComponentsInChildren<Toggle>();
        foreach (Toggle t in toggles)
        {
            t.isOn = false;
        }

        if (!toggle.isOn)
        {
            toggle.isOn = true;
        }

        gridUI.RefreshUnitListByCategory(0);
    }
}
