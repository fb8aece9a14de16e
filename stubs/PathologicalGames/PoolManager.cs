// Stand-in for PathologicalGames PoolManager: PoolManager.Pools (ContainsKey, TryGetValue, indexer,
// Create) and SpawnPool (Spawn, Despawn, Despawn after a delay). Despawn deactivates the instance and
// keeps it; Spawn reuses an inactive instance of the same prefab or instantiates a new one.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    public static class PoolManager
    {
        public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
    }

    public class SpawnPoolsDict
    {
        private readonly Dictionary<string, SpawnPool> _pools = new Dictionary<string, SpawnPool>();

        public SpawnPool this[string poolName]
        {
            get
            {
                SpawnPool pool;
                if (!TryGetValue(poolName, out pool))
                {
                    throw new KeyNotFoundException("No pool named " + poolName);
                }
                return pool;
            }
        }

        // The pool's object belongs to the scene it was made in, so it is a new pool after a scene load.
        public SpawnPool Create(string poolName)
        {
            var owner = new GameObject(poolName + "Pool");
            SpawnPool pool = owner.AddComponent<SpawnPool>();
            _pools[poolName] = pool;
            return pool;
        }

        public bool ContainsKey(string poolName)
        {
            SpawnPool pool;
            return TryGetValue(poolName, out pool);
        }

        // A pool destroyed with its scene is forgotten here.
        public bool TryGetValue(string poolName, out SpawnPool pool)
        {
            if (_pools.TryGetValue(poolName, out pool) && pool == null)
            {
                _pools.Remove(poolName);
                pool = null;
            }
            return pool != null;
        }
    }

    public class SpawnPool : MonoBehaviour
    {
        private readonly Dictionary<Transform, Transform> _prefabOf = new Dictionary<Transform, Transform>();
        private readonly Dictionary<Transform, List<Transform>> _despawned = new Dictionary<Transform, List<Transform>>();
        private readonly HashSet<Transform> _isDespawned = new HashSet<Transform>();
        // Counts spawns per instance so a delayed despawn left over from an earlier use cannot hit a respawn.
        private readonly Dictionary<Transform, int> _spawnCount = new Dictionary<Transform, int>();

        public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot)
        {
            Transform instance = TakeDespawned(prefab);
            if (instance == null)
            {
                instance = Instantiate(prefab, pos, rot);
                // Kept under the pool so instances go away with the pool's scene.
                instance.SetParent(transform, true);
                _prefabOf[instance] = prefab;
                _spawnCount[instance] = 0;
            }
            instance.position = pos;
            instance.rotation = rot;
            _spawnCount[instance]++;
            // SetActive(true) runs the instance's OnEnable, as a fresh spawn would.
            instance.gameObject.SetActive(true);
            return instance;
        }

        public void Despawn(Transform instance)
        {
            if (instance == null || !_prefabOf.ContainsKey(instance))
            {
                Debug.LogWarning("SpawnPool " + name + ": not spawned here: " + (instance ? instance.name : "null"));
                return;
            }
            if (!_isDespawned.Add(instance))
            {
                return;
            }
            instance.gameObject.SetActive(false);
            List<Transform> list;
            if (!_despawned.TryGetValue(_prefabOf[instance], out list))
            {
                list = new List<Transform>();
                _despawned[_prefabOf[instance]] = list;
            }
            list.Add(instance);
        }

        public void Despawn(Transform instance, float seconds)
        {
            if (instance == null || !_prefabOf.ContainsKey(instance))
            {
                Despawn(instance);
                return;
            }
            StartCoroutine(DespawnLater(instance, _spawnCount[instance], seconds));
        }

        private IEnumerator DespawnLater(Transform instance, int spawn, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            if (instance != null && _spawnCount[instance] == spawn)
            {
                Despawn(instance);
            }
        }

        private Transform TakeDespawned(Transform prefab)
        {
            List<Transform> list;
            if (!_despawned.TryGetValue(prefab, out list))
            {
                return null;
            }
            while (list.Count > 0)
            {
                Transform instance = list[list.Count - 1];
                list.RemoveAt(list.Count - 1);
                _isDespawned.Remove(instance);
                // Something else may have destroyed a pooled instance meanwhile.
                if (instance != null)
                {
                    return instance;
                }
            }
            return null;
        }
    }
}
