/*
 * While moving, the unit goes underground: the animator flag is set, its collider disabled and
 * attack input blocked, and all of it is restored when it stops. Initialize must run first so the
 * collider is cached.
 */
using UnityEngine;

public class UndergroundAbility : Ability
{
    private bool _moving;
    private Collider _collider;

    private const string _animUnderground = "Underground";
    private int _animUndergroundHash;

    public override void Initialize()
    {
        _animUndergroundHash = Animator.StringToHash(_animUnderground);
        _collider = _owner.GetComponent<Collider>();
    }

    protected override void Effect(bool moving)
    {
        _moving = moving;
        _owner.Animator.SetBool(_animUndergroundHash, _moving);
        _collider.enabled = !_moving;
        _owner.AttackInputEnabled = !_moving;
    }
}
