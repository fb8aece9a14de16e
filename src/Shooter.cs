/*
 * Fires projectiles at a fixed interval from a randomly chosen spawn point, with a random aim
 * error that grows as accuracy falls. It has no Update method. Timing advances only when
 * ManageUpdate is called from outside. Projectiles are either instantiated or taken from a
 * PoolManager pool named after the prefab, depending on the game setup, and then launched with
 * this shooter's damage, lifetime and knockback.
 */
using System;
using UnityEngine;
using PathologicalGames;

public class Shooter : MonoBehaviour {
    [SerializeField] Projectile _projectile;
    float _currentRate;

    [SerializeField] LayerMask _targetsLayer;
    [SerializeField] float _damage;
    [SerializeField] float _projectileLifeTime;
    [SerializeField] float _knockbackForce;
    [SerializeField] Transform[] _points;
    [SerializeField] float _rate = 1;
    [SerializeField, Range(0, 1f)] float _accuracy = 1;

    void Start()
    {
        _currentRate = _rate;
    }

    Transform Spawn(GameObject gameobject, Vector3 position, Quaternion rotation)
    {
        SpawnPool pool;
        // One pool exists per prefab name. It is created the first time that prefab is spawned.
        if (!PoolManager.Pools.TryGetValue(gameobject.name, out pool))
        {
            pool = PoolManager.Pools.Create(gameobject.name);
        }

        return pool.Spawn(gameobject.transform, position, rotation);
    }

    public void ManageUpdate()
    {
        // This is a countdown in seconds. With _rate 0.5, a shot fires every half second. Each
        // call fires at most one shot, even after a long frame.
        _currentRate -= Time.deltaTime;
        if (_currentRate <= 0)
        {
            _currentRate = _rate;

            Transform spawnPoint = _points[SyncedRandom.Range(0, _points.Length)];
            Projectile projectile = null;

            // Each quaternion component is shifted by up to ±(1 - accuracy) and then normalized.
            // Accuracy 1 gives no spread, and accuracy 0.8 shifts each component by up to ±0.2.
            float deviation = 1 - _accuracy;
            Quaternion rotation = spawnPoint.rotation;
            rotation.w += SyncedRandom.Range(-deviation, deviation);
            rotation.x += SyncedRandom.Range(-deviation, deviation);
            rotation.y += SyncedRandom.Range(-deviation, deviation);
            rotation.z += SyncedRandom.Range(-deviation, deviation);
            rotation = Quaternion.Normalize(rotation);

            if (!Manager.Instance.GameSetup.Pooling)
            {
                projectile = Instantiate(_projectile, spawnPoint.position, rotation);
            }
            else
            {
                // A pooled instance needs Setup with the prefab name before Shoot.
                projectile = Manager.Instance.GetProjectile(Spawn(_projectile.gameObject, spawnPoint.position, rotation));
                projectile.Setup(_projectile.name);
            }

            projectile.Shoot(_targetsLayer, _damage, _projectileLifeTime, _knockbackForce);
        }

    }

    /// <summary>
    /// In the editor, draws a yellow sphere at each assigned spawn point and skips empty slots.
    /// </summary>
    private void OnDrawGizmos()
    {
        if(_points != null)
        {
            Gizmos.color = Color.yellow;
            for (int i = 0; i < _points.Length; i++)
            {
                if (_points[i])
                    Gizmos.DrawSphere(_points[i].position, 0.5f);
            }
        }
    }
}
