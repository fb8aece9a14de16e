/*
 * Holds one team's arrangement of unit slots on a scene object, with helpers that give the total
 * cost and per-unit counts used by the placement buttons. After Setup the object survives scene
 * loads. When a newly loaded formation of the same team starts, it takes over the surviving
 * formation's slot array, pushes those units into the GridUI icon rows and destroys the older
 * object, so that team keeps a single formation object.
 */
using UnityEngine;

public class GridFormation : MonoBehaviour
{
    private Sprite _flag;
    [SerializeField]
    private BattleGrid.teamside _team;
    [SerializeField]
    private GridSlot[] _slots;

    public GridSlot[] Slots
    {
        get { return _slots; }
        set {_slots = value;}
    }

    public BattleGrid.teamside Team
    {
        get { return _team; }
        set { _team = value; }
    }

    /// <summary>
    /// Sums Cost over non-empty slots: slots holding costs 3, empty and 5 give 8.
    /// </summary>
    public int TotalCost
    {
        get
        {
            int total = 0;
            for (int i = 0; i < _slots.Length; i++)
            {
                var unit = _slots[i];
                if (unit)
                    total += unit.Cost;
            }
            return total;
        }
    }

    public Sprite Flag
    {
        get { return _flag; }
        set { _flag = value; }
    }

    void Start()
    {
        var formations = FindObjectsOfType<GridFormation>();
        foreach (var formation in formations)
        {
            if (formation.Team == Team && formation != this)
            {
                // Arrays are reference types, so this formation now uses the same array object,
                // not a copy. The icon rows must have at least Slots.Length entries.
                Slots = formation.Slots;
                print("Refresh slots");

                for (int i = 0; i < Slots.Length; i++)
                {
                    // Player units fill two icon rows and enemy units fill one.
                    if (Team == BattleGrid.teamside.Player)
                    {
                        GridUI.Instance.GridIcons[i].Set(Slots[i]);
                        GridUI.Instance.GridIconsA[i].Set(Slots[i]);
                    }
                    else if (Team == BattleGrid.teamside.Enemy)
                    {
                        GridUI.Instance.GridIconsB[i].Set(Slots[i]);
                    }
                }

                Destroy(formation.gameObject);
                GridUI.Instance.Refresh();
            }
        }
    }

    public void Clear()
    {
        for (int i = 0; i < _slots.Length; i++)
        {
            _slots[i] = null;
        }
    }

    /// <summary>
    /// Counts slots whose UnitPath equals this unit's, so distinct assets with the same path count
    /// together; a null unit gives 0.
    /// </summary>
    public int UnitInstances(GridSlot unit)
    {
        if (!unit)
            return 0;
        int total = 0;
        for (int i = 0; i < Slots.Length; i++)
        {
            var slot = Slots[i];
            if (slot && slot.UnitPath == unit.UnitPath)
                total++;
        }
        return total;
    }

    public void Setup()
    {
        DontDestroyOnLoad(gameObject);
    }
}
