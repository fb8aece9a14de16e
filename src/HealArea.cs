/*
 * A DamageArea whose periodic effect heals each target by the amount.
 */
using UnityEngine;

public class HealArea : DamageArea
{
    protected override void Affect(Character character)
    {
        character.Heal(_amount, true);
    }
}
