// Stand-in for the PathologicalGames SpawnPool: a named pool of copies of registered prefabs.
// Spawn reuses an inactive despawned copy of the prefab or instantiates a new one, parents it,
// activates it and broadcasts OnSpawned; Despawn parents it back under the pool's group, broadcasts
// OnDespawned and deactivates it. Enumerating a pool yields its spawned instances in spawn order.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    public class SpawnPool : MonoBehaviour, IEnumerable<Transform>
    {
        public string poolName;

        readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        readonly List<Transform> spawned = new List<Transform>();
        readonly List<Transform> despawned = new List<Transform>();
        readonly Dictionary<Transform, string> prefabOf = new Dictionary<Transform, string>();

        public Transform group { get { return transform; } }

        // Registers a prefab under its name; it is kept inactive under the pool's group.
        public void AddPrefab(GameObject prefab)
        {
            prefab.SetActive(false);
            prefab.transform.SetParent(group, false);
            prefabs[prefab.name] = prefab;
        }

        public Transform Spawn(string prefabName)
        {
            return Spawn(prefabName, null, null, null);
        }

        public Transform Spawn(string prefabName, Transform parent)
        {
            return Spawn(prefabName, null, null, parent);
        }

        public Transform Spawn(string prefabName, Vector3 pos, Quaternion rot)
        {
            return Spawn(prefabName, pos, rot, null);
        }

        Transform Spawn(string prefabName, Vector3? pos, Quaternion? rot, Transform parent)
        {
            if (prefabName == null || !prefabs.TryGetValue(prefabName, out GameObject prefab) || prefab == null)
            {
                Debug.LogError("[SpawnPool " + poolName + "] No prefab named '" + prefabName + "'");
                return null;
            }

            despawned.RemoveAll(t => t == null);
            Transform inst = despawned.Find(t => prefabOf[t] == prefabName);
            if (inst != null)
            {
                despawned.Remove(inst);
            }
            else
            {
                GameObject copy = Instantiate(prefab);
                // Each copy keeps the prefab's exact name in this stub, whereas PoolManager's own
                // pools add a three-digit count to each new instance's name.
                copy.name = prefab.name;
                inst = copy.transform;
                prefabOf[inst] = prefabName;
            }

            inst.SetParent(parent != null ? parent : group, false);
            inst.localPosition = prefab.transform.localPosition;
            inst.localRotation = prefab.transform.localRotation;
            inst.localScale = prefab.transform.localScale;
            if (pos.HasValue) inst.position = pos.Value;
            if (rot.HasValue) inst.rotation = rot.Value;

            spawned.Add(inst);
            inst.gameObject.SetActive(true);
            inst.gameObject.BroadcastMessage("OnSpawned", SendMessageOptions.DontRequireReceiver);
            return inst;
        }

        public void Despawn(Transform instance)
        {
            if (instance == null || !spawned.Remove(instance))
            {
                Debug.LogWarning("[SpawnPool " + poolName + "] Despawn of an instance not spawned by this pool: " + (instance != null ? instance.name : "null"));
                return;
            }
            instance.SetParent(group, false);
            instance.gameObject.BroadcastMessage("OnDespawned", SendMessageOptions.DontRequireReceiver);
            instance.gameObject.SetActive(false);
            despawned.Add(instance);
        }

        public bool IsSpawned(Transform instance)
        {
            return instance != null && spawned.Contains(instance);
        }

        public IEnumerator<Transform> GetEnumerator()
        {
            spawned.RemoveAll(t => t == null);
            return new List<Transform>(spawned).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        void OnDestroy()
        {
            PoolManager.Pools.Remove(this);
        }
    }
}
