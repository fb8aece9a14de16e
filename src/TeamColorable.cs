/*
 * On start, tints every listed colorable with the enemy or player colour from the shared manager.
 * The choice depends on whether the Character found on this object or its parents is an enemy.
 */
using UnityEngine;

public class TeamColorable : MonoBehaviour
{
    [SerializeField]
    private Colorable[] _colorables;

    private void Start()
    {
        Setup();
    }

    private void Setup()
    {
        Color c = new Color();
        Character character = GetComponentInParent<Character>();
        if (character.IsEnemy)
        {
            c = Manager.Instance.EnemyColor;
        }
        else
        {
            c = Manager.Instance.PlayerColor;
        }

        for (int i = 0; i < _colorables.Length; i++)
        {
            _colorables[i].Colorize(c);
        }
    }
}
