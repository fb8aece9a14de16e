using UnityEngine;

/// <summary>
/// A unit's special power, kept as an asset and cloned per unit by Character. Setup hooks both
/// Effect overloads to the owner's move and pre-damage events, so a subclass overrides only the
/// one it reacts to.
/// </summary>
public abstract class Ability : ScriptableObject
{
    protected Character _owner;

    /// <summary>
    /// Called on the clone, never on the shared asset, so the hooks belong to this unit alone.
    /// </summary>
    public void Setup(Character owner)
    {
        _owner = owner;
        _owner.OnMove += Effect;
        _owner.OnPreDamage += Effect;
    }

    /// <summary>
    /// Runs after Setup, once the owner is known; subclasses read the owner's components here.
    /// </summary>
    public virtual void Initialize()
    {
    }

    /// <summary>
    /// True when the owner starts moving, false when it stops.
    /// </summary>
    protected virtual void Effect(bool moving)
    {
    }

    /// <summary>
    /// Runs before the owner takes damage from character, which may be null.
    /// </summary>
    protected virtual void Effect(Character character)
    {
    }
}
