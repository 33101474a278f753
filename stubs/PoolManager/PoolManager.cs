// Stand-in for the PathologicalGames PoolManager library: the registry of named spawn pools.
// The host creates each pool with PoolManager.Pools.Create(name) and registers its prefabs with
// SpawnPool.AddPrefab.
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
        readonly Dictionary<string, SpawnPool> pools = new Dictionary<string, SpawnPool>();

        public SpawnPool this[string poolName]
        {
            get
            {
                if (pools.TryGetValue(poolName, out SpawnPool pool) && pool != null) return pool;
                throw new KeyNotFoundException("[PoolManager] No pool named '" + poolName + "'");
            }
        }

        // Creates a pool on a new GameObject of that name (its transform is the pool's group),
        // replacing any earlier pool of that name.
        public SpawnPool Create(string poolName)
        {
            var go = new GameObject(poolName);
            SpawnPool pool = go.AddComponent<SpawnPool>();
            pool.poolName = poolName;
            pools[poolName] = pool;
            return pool;
        }

        internal void Remove(SpawnPool pool)
        {
            if (pool.poolName != null && pools.TryGetValue(pool.poolName, out SpawnPool found) && ReferenceEquals(found, pool))
                pools.Remove(pool.poolName);
        }
    }
}
