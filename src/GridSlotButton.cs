/*
 * Drives one cell of the formation editor UI. Each cell remembers the unit it shows and, when
 * pressed, toggles between empty and the unit currently selected in GridUI. Set() edits the player
 * formation and SetOpponent() edits the enemy one, both at this cell's Index, after checking the
 * match cost limit and the unit's per-team maximum; Clear empties the cell and both formations.
 * Everything goes through the GridUI and MainMenu singletons and GameDatabase.Match, which must be
 * assigned beforehand.
 */
using UnityEngine;
using UnityEngine.UI;

public class GridSlotButton : MonoBehaviour
{

    private int _index;
    private GridSlot _unit;
    [SerializeField]
    private Image _icon;

    private GridFormation _formation;

    public int Index
    {
        get
        {
            return _index;
        }
        set
        {
            _index = value;
        }
    }

    public void Clear()
    {
        _unit = null;
        _icon.sprite = GridUI.Instance.EmptySlot;
        GridUI.Instance.PlayerFormation.Slots[Index] = null;
        GridUI.Instance.EnemyFormation.Slots[Index] = null; 
    }

    //To be used only in two player versus
    public void ClearPlayer()
    {
        _unit = null;
        _icon.sprite = GridUI.Instance.EmptySlot;
        GridUI.Instance.PlayerFormation.Slots[Index] = null;
    }

    /// <summary>
    /// Redraws only a filled cell; an empty cell keeps whatever sprite it already shows.
    /// </summary>
    public void Refresh()
    {
        if (_unit)
        {
            _icon.sprite = _unit.Icon;
        }
    }

    public void SetFormation(GridFormation formation)
    {
        _formation = formation;
    }

    /// <summary>
    /// Display-only update; a null unit empties the cell.
    /// </summary>
    public void Set(GridSlot unit)
    {
        if(!unit)
        {
            _unit = null;
            _icon.sprite = GridUI.Instance.EmptySlot;
        }
        else
        {
            _unit = unit;
            _icon.sprite = _unit.Icon;
        }
    }

    /// <summary>
    /// An empty cell accepts the selected unit only if the player's current total plus its cost
    /// stays within CostLimit. With a total of 8, a cost of 3 and a limit of 10, the sum is 11, so
    /// the press is ignored. A filled cell is emptied with no checks.
    /// </summary>
    public void Set()
    {
        if (!_unit)
        {
            if (!GridUI.Instance.SelectedUnit)
                return;

            if((GridUI.Instance.PlayerFormation.TotalCost + GridUI.Instance.SelectedUnit.Cost) > GameDatabase.Match.CostLimit)
            {
                return;
            }

            // Limits of 100 or more are skipped. With MaxAllowed 2 and two copies already placed,
            // a third is refused.
            if(GridUI.Instance.SelectedUnit.MaxAllowed < 100)
            {
                int totalInstances = GridUI.Instance.PlayerFormation.UnitInstances(GridUI.Instance.SelectedUnit);
                if(totalInstances >= GridUI.Instance.SelectedUnit.MaxAllowed)
                {
                    return;
                }
            }

            _unit = GridUI.Instance.SelectedUnit;
            _icon.sprite = _unit.Icon;
        }
        else
        {
            _unit = null;
            _icon.sprite = GridUI.Instance.EmptySlot;
        }
        // Runs after either branch, so the formation always matches the icon; a refused placement
        // returns early and changes nothing.
        GridUI.Instance.PlayerFormation.Slots[Index] = _unit;
        GridUI.Instance.Refresh();
        MainMenu.Instance.PlayUnitSlot();
    }

    /// <summary>
    /// Mirrors Set() but checks and writes EnemyFormation instead of PlayerFormation.
    /// </summary>
    public void SetOpponent()
    {
        if (!_unit)
        {
            if (!GridUI.Instance.SelectedUnit)
                return;

            if ((GridUI.Instance.EnemyFormation.TotalCost + GridUI.Instance.SelectedUnit.Cost) > GameDatabase.Match.CostLimit)
            {
                return;
            }

            if (GridUI.Instance.SelectedUnit.MaxAllowed < 100)
            {
                int totalInstances = GridUI.Instance.EnemyFormation.UnitInstances(GridUI.Instance.SelectedUnit);
                if (totalInstances >= GridUI.Instance.SelectedUnit.MaxAllowed)
                {
                    return;
                }
            }

            _unit = GridUI.Instance.SelectedUnit;
            _icon.sprite = _unit.Icon;
        }
        else
        {
            _unit = null;
            _icon.sprite = GridUI.Instance.EmptySlot;
        }
        GridUI.Instance.EnemyFormation.Slots[Index] = _unit;
        GridUI.Instance.Refresh();
        MainMenu.Instance.PlayUnitSlot();
    }
}
