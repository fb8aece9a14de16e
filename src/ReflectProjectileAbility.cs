/*
 * Lets a unit block single-target projectiles while it is not shooting. Effect plays the block
 * animation and cancels the next damage. The owner's projectile-hit event turns the projectile
 * around and fires a pooled copy back at this unit's targets. Initialize must run before any hits
 * arrive, since it subscribes Deflect.
 */
using UnityEngine;

public class ReflectProjectileAbility : Ability
{
    [SerializeField]
    private float _accuracy;

    private const string _animBlock = "Block";
    private int _animBlockHash;

    public override void Initialize()
    {
        _animBlockHash = Animator.StringToHash(_animBlock);
        _owner.OnProjectileHit += Deflect;
    }

    protected override void Effect(Character character)
    {
        if (_owner.Shooting)
        {
            return;
        }

        // Only projectile shooters whose projectile has zero radius are blocked; projectiles with
        // a positive radius get through.
        if (character != null && character.Archer.ShootMode == archer.shootMode.Projectile && character.Archer.Projectile.Radius <= 0f)
        {
            _owner.Animator.SetTrigger(_animBlockHash);
            _owner.CancelNextDamage();
            _owner.Archer.PlayShootSound();
        }
    }

    private void Deflect(Projectile projectile)
    {
        if (projectile.Radius > 0f || _owner.Shooting)
        {
            return;
        }

        projectile.transform.Rotate(Vector3.up * 180f);
        Quaternion rotation = projectile.transform.rotation;
        Projectile shotProjectile = null;

        // The copy is spawned from the attacker's projectile prefab at the hit point, turned 180
        // degrees, keeps the original damage and lifetime, and is owned by this unit.
        shotProjectile = Manager.Instance.GetProjectile(Spawn(projectile.Owner.Archer.Projectile.gameObject, projectile.transform.position, rotation));
        shotProjectile.Setup(projectile.Owner.Archer.Projectile.name);

        shotProjectile.Shoot(_owner.Archer.TargetsLayer, projectile.Damage, projectile.Owner.Archer.BulletLifeTime, 0f, _owner);
    }

    /// <summary>
    /// Spawns from a pool named after the prefab, creating that pool on first use.
    /// </summary>
    private Transform Spawn(GameObject gameobject, Vector3 position, Quaternion rotation)
    {
        PathologicalGames.SpawnPool pool;
        if (!PathologicalGames.PoolManager.Pools.TryGetValue(gameobject.name, out pool))
            pool = PathologicalGames.PoolManager.Pools.Create(gameobject.name);

        return pool.Spawn(gameobject.transform, position, rotation);
    }
}
