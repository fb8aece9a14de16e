/*
 * Stores a team's slot array as a saved asset; the flag sprite is private and lacks
 * SerializeField, so it is kept only in memory and never saved.
 */
using UnityEngine;

public class GridFormationData : ScriptableObject
{
    private Sprite _flag;
    [SerializeField]
    BattleGrid.teamside _team;
    [SerializeField]
    GridSlot[] _slots;

    public GridSlot[] Slots
    {
        get { return _slots; }
        set { _slots = value; }
    }

    public BattleGrid.teamside Team
    {
        get { return _team; }
        set { _team = value; }
    }

    public Sprite Flag
    {
        get { return _flag; }
        set { _flag = value; }
    }
}
