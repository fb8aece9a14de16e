/*
 * One cell of a grid of trigger volumes; it tracks which allied and enemy characters are inside
 * it. Entering the trigger removes a character from the list of the cell it was in, adds it here
 * and updates its Area link. CacheLevels asks the FieldManager for the square ring of cells at
 * each distance and stores the non-empty rings. GetCharacters then gathers the characters around
 * this cell without recomputing neighbours.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FieldArea : MonoBehaviour
{
    /// <summary>
    /// Wraps one ring of cells so that an array of rings can be serialized, since Unity does not
    /// serialize nested arrays directly.
    /// </summary>
    [Serializable]
    public class AreaGroup
    {
        [SerializeField]
        private FieldArea[] _links;

        public FieldArea[] Links
        {
            get
            {
                return _links;
            }
            set
            {
                _links = value;
            }
        }
    }

    /// <summary>
    /// Coordinates in the FieldManager's grid; GetAdjacent truncates both to int.
    /// </summary>
    [SerializeField]
    private Vector2 _id;

    [SerializeField]
    private FieldManager _manager;

    private BoxCollider _collider;

    [SerializeField]
    private AreaGroup[] _cachedLevels;

    public AreaGroup[] CachedLevels
    {
        get
        {
            return _cachedLevels;
        }
    }

    public Vector2 Id
    {
        get
        {
            return _id;
        }
        set
        {
            _id = value;
        }
    }

    public FieldManager FieldManager
    {
        get
        {
            return _manager;
        }
        set
        {
            _manager = value;
        }
    }

    private List<Character> _allies = new List<Character>();

    public List<Character> Allies
    {
        get
        {
            return _allies;
        }
    }

    private List<Character> _enemies = new List<Character>();

    public List<Character> Enemies
    {
        get
        {
            return _enemies;
        }
    }

    void OnTriggerEnter(Collider collider)
    {
        Character c = Manager.Instance.GetCharacter(collider);

        // Colliders tagged neither ally nor enemy match neither branch and are ignored.
        if (collider.CompareTag(Manager.Instance.GameSetup.AllyTag))
        {
            // Removing the character from its previous cell first keeps it from staying listed in
            // the cell it left.
            if (c.Area)
            {
                c.Area.RemoveCharacter(c, false);
            }
            AddCharacter(c, false);
            c.Area = this;
        }
        else if (collider.CompareTag(Manager.Instance.GameSetup.EnemyTag))
        {
            if (c.Area)
            {
                c.Area.RemoveCharacter(c, true);
            }
            AddCharacter(c, true);
            c.Area = this;
        }
    }

    /// <summary>
    /// The Contains check stops re-entering the same trigger from listing a character twice.
    /// </summary>
    public void AddCharacter(Character character, bool enemy)
    {
        if (enemy)
        {
            if (!Enemies.Contains(character))
            {
                Enemies.Add(character);
            }
        }
        else
        {
            if (!Allies.Contains(character))
            {
                Allies.Add(character);
            }
        }
    }

    /// <summary>
    /// Removing a character that isn't listed does nothing.
    /// </summary>
    public void RemoveCharacter(Character character, bool enemy)
    {
        if (enemy)
        {
            if (Enemies.Contains(character))
            {
                Enemies.Remove(character);
            }
        }
        else
        {
            if (Allies.Contains(character))
            {
                Allies.Remove(character);
            }
        }
    }

    public FieldArea[] GetAdjacent(int level = 1, bool strict = false)
    {
        return _manager.GetAdjacent((int)_id.x, (int)_id.y, level, strict);
    }

    /// <summary>
    /// Level 0 returns this cell's own list object, not a copy, so changes to the result change the
    /// cell. Level n gathers ring n from CachedLevels.
    /// </summary>
    public List<Character> GetCharacters(bool enemies, int level = 1, bool strict = false)
    {
        List<Character> characters = new List<Character>();
        if (level == 0)
        {
            if (enemies)
            {
                characters = Enemies;
            }
            else
            {
                characters = Allies;
            }
        }
        else
        {
            // CacheLevels must have run first. A level beyond the cached rings, or any level above
            // 0 with no cache, gives an empty list.
            if (level > CachedLevels.Length)
            {
                return characters;
            }

            foreach (var area in CachedLevels[level - 1].Links)
            {
                if (enemies)
                {
                    characters.AddRange(area.Enemies);
                }
                else
                {
                    characters.AddRange(area.Allies);
                }
                
            }
        }
        return characters;
    }

    public void CacheLevels()
    {
        // Always asks for rings 1 to 100. On a rectangular grid, rings past the edge are empty and
        // skipped, so entry n-1 holds ring n. For example, cell (0,0) of a 4x4 grid caches rings
        // of 3, 5 and 7 cells.
        int maxLevels = 100;
        int level = 0;

        List<AreaGroup> levels = new List<AreaGroup>();
        while (maxLevels > 0)
        {
            maxLevels--;
            level++;
            FieldArea[] adjacents = GetAdjacent(level, true);
            if (adjacents.Length > 0)
            {
                AreaGroup group = new AreaGroup();
                group.Links = adjacents;
                levels.Add(group);
            }
        }

        _cachedLevels = levels.ToArray();
    }

    void OnDrawGizmos()
    {
        // Draws a translucent green box and a teal outline at the area's position, sized by the
        // collider's local size.
        if (!_collider)
        {
            _collider = GetComponent<BoxCollider>();
        }
        Gizmos.color = new Color(0.5f, 0.9f, 0.5f, 0.1f);
        Gizmos.DrawCube(transform.position, _collider.size);
        Gizmos.color = new Color(0.4f, 0.7f, 0.7f, 0.2f);
        Gizmos.DrawWireCube(transform.position, _collider.size);
    }

    void OnDrawGizmosSelected()
    {
        if (!_collider)
        {
            _collider = GetComponent<BoxCollider>();
        }
    }

}
