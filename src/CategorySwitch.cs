/*
 * Refreshes the grid's unit list for this toggle's category, but only when the toggle turns on.
 */
using UnityEngine;

public class CategorySwitch : MonoBehaviour {

    public GridSlot.category category;

    public void OnToggleChange(bool value)
    {
        if (value)
            GridUI.Instance.RefreshUnitListByCategory((int)category);
    }
}
