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
        SpawnPool _spawnPool;
        if (!PoolManager.Pools.TryGetValue(gameobject.name, out _spawnPool))
        {
            _spawnPool = PoolManager.Pools.Create(gameobject.name);
        }

        return _spawnPool.Spawn(gameobject.transform, position, rotation);
    }

    public void ManageUpdate()
    {
        _currentRate -= Time.deltaTime;
        if (_currentRate <= 0)
        {
            _currentRate = _rate;

            Transform _spawnPoint = _points[SyncedRandom.Range(0, _points.Length)];
            Projectile _p = null;

            float _deviation = 1 - _accuracy;
            Quaternion _quaternion = _spawnPoint.rotation;
            _quaternion.w += SyncedRandom.Range(-_deviation, _deviation);
            _quaternion.x += SyncedRandom.Range(-_deviation, _deviation);
            _quaternion.y += SyncedRandom.Range(-_deviation, _deviation);
            _quaternion.z += SyncedRandom.Range(-_deviation, _deviation);
            _quaternion = Quaternion.Normalize(_quaternion);

            if (!Manager.Instance.GameSetup.Pooling)
            {
                _p = Instantiate(_projectile, _spawnPoint.position, _quaternion);
            }
            else
            {
                _p = Manager.Instance.GetProjectile(Spawn(_projectile.gameObject, _spawnPoint.position, _quaternion));
                _p.Setup(_projectile.name);
            }

            _p.Shoot(_targetsLayer, _damage, _projectileLifeTime, _knockbackForce);
        }

    }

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
