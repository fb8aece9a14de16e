/*
 * A DamageArea whose periodic effect passes the amount to SpeedUp on each target.
 */
using UnityEngine;

public class SpeedArea : DamageArea
{
    protected override void Affect(Character character)
    {
        character.SpeedUp(_amount);
    }
}
