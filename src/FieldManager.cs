/*
 * Holds the field's cells as a grid stored column by column in GridPair entries and answers
 * neighbourhood queries. Awake turns the whole object off when area mode is disabled. It reads
 * that setting from the debug menu's options when the in-game debug menu is enabled, and from
 * GameSetup otherwise. GetAdjacent returns the full square of cells around a coordinate or, when
 * strict, only its outer ring, clipped to the grid in both cases.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FieldManager : MonoBehaviour
{
    [Serializable]
    public class GridPair
    {
        [SerializeField]
        private FieldArea[] _pairs;

        public FieldArea[] Pairs
        {
            get
            {
                return _pairs;
            }
            set
            {
                _pairs = value;
            }
        }
    }

    [SerializeField]
    private FieldArea _areaTemplate;

    [SerializeField]
    private FieldArea[] _areas;

    [SerializeField]
    private GridPair[] _areaGrid = new GridPair[] { };

    public FieldArea[] Areas
    {
        get
        {
            return _areas;
        }

        set
        {
            _areas = value;
        }
    }

    public GridPair[] AreaGrid
    {
        get
        {
            return _areaGrid;
        }
        set
        {
            _areaGrid = value;
        }
    }

    /// <summary>
    /// Width counts columns. Length reads only the first column, so it needs at least one column
    /// and matches the other columns only if all have equal length.
    /// </summary>
    public int Width
    {
        get
        {
            return _areaGrid.Length;
        }
    }

    public int Length
    {
        get
        {
            return _areaGrid[0].Pairs.Length;
        }
    }

    void Awake()
    {
        bool display = true;
        if (Manager.Instance.GameSetup.EnableIngameDebugMenu)
        {
            display = DebugMenu.Options.AreaMode;
        }
        else
        {
            display = Manager.Instance.GameSetup.UseAreaMode;
        }

        if (!display)
        {
            gameObject.SetActive(false);
        }
    }

    public FieldArea[] GetAdjacent(int x, int y, int level = 1, bool strict = false)
    {
        // A level below 1 returns only the cell at (x, y).
        if (level < 1)
        {
            FieldArea[] self = new FieldArea[1];
            self[0] = _areaGrid[x].Pairs[y];
            return self;
        }

        int xMin = x - level;
        int yMin = y - level;
        int xMax = x + level;
        int yMax = y + level;
        List<FieldArea> adjacents = new List<FieldArea>();
        if (Manager.Instance)
        {
            // Capacity only reserves space; the list still grows past it.
            adjacents.Capacity = Manager.Instance.Allies.Count + Manager.Instance.Enemies.Count;
        }
        for (int i = xMin; i < xMax + 1; i++)
        {
            if (i < 0)
            {
                continue;
            }
            if (i >= _areaGrid.Length)
            {
                continue;
            }
            for (int j = yMin; j < yMax + 1; j++)
            {
                if (j < 0)
                {
                    continue;
                }
                if(j >= _areaGrid[i].Pairs.Length)
                {
                    continue;
                }
                if (strict)
                {
                    // Strict keeps only border cells. Around (2,2) at level 1 that is 8 cells
                    // without the centre, against 9 when not strict. Border cells outside the grid
                    // are skipped, so corner (0,0) at strict level 1 gives 3.
                    if (i == xMin || i == xMax || j == yMin || j == yMax)
                    {
                        adjacents.Add(_areaGrid[i].Pairs[j]);
                    }
                }
                else
                {
                    adjacents.Add(_areaGrid[i].Pairs[j]);
                }
            }
        }

        return adjacents.ToArray();
    }
}
