/*
 * At a regular interval, deals fixed damage to every living character of the chosen team or of
 * both teams, as long as a Manager exists and the battle has not ended. The damage has no source
 * position, knockback or owner.
 */
using UnityEngine;
using System.Collections.Generic;

public class GlobalDamage : MonoBehaviour
{
    [SerializeField]
    private int _damage;
    [SerializeField]
    private float _rate;
    [SerializeField]
    private targetTeam _targetTeam;

    private float _currentRate;

    public enum targetTeam { Ally, Enemy, Both }

    void Start()
    {
        _currentRate = _rate;
    }

    void FixedUpdate()
    {
        if (!Manager.Instance)
        {
            return;
        }

        if (Manager.Instance.BattleEnded)
        {
            return;
        }

        // The countdown pauses while no Manager exists or the battle is over. A rate of 0 or less
        // fires on every fixed step.
        if (_currentRate <= 0)
        {
            _currentRate = _rate;

            if (_targetTeam == targetTeam.Ally || _targetTeam == targetTeam.Both)
            {
                DamageTeam(Manager.Instance.Allies);
            }

            if (_targetTeam == targetTeam.Enemy || _targetTeam == targetTeam.Both)
            {
                DamageTeam(Manager.Instance.Enemies);
            }
        }
        else
        {
            _currentRate -= Time.deltaTime;
        }
    }

    private void DamageTeam(List<Character> characters)
    {
        for (int i = 0; i < characters.Count; i++)
        {
            Character character = characters[i];
            if (!character.Dead)
            {
                character.Damage(_damage, Vector3.zero, 0f, 0f, 0f, null, false);
            }
        }
    }
}
