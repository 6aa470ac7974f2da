// Stand-in for the ObjectPool script (Spawn/Recycle extension methods): clones of a prefab are
// made with Object.Instantiate, parked inactive under the pool's own object, handed out by Spawn
// and taken back by Recycle. The pool's object is made on first use, kept across scene loads and
// made again if it was destroyed.
using System.Collections.Generic;
using UnityEngine;

public sealed class ObjectPool : MonoBehaviour
{
    sealed class Pool
    {
        public GameObject prefab;
        public readonly List<GameObject> parked = new List<GameObject>();
        public readonly List<GameObject> spawned = new List<GameObject>();
    }

    static ObjectPool instance;

    readonly Dictionary<GameObject, Pool> pools = new Dictionary<GameObject, Pool>();
    readonly Dictionary<GameObject, Pool> owners = new Dictionary<GameObject, Pool>();

    static ObjectPool Instance
    {
        get
        {
            if (!instance)
            {
                var go = new GameObject("ObjectPool");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<ObjectPool>();
            }
            return instance;
        }
    }

    /// <summary>Makes the prefab's pool, or tops it up, to initialPoolSize parked clones.</summary>
    internal static void CreatePool(GameObject prefab, int initialPoolSize)
    {
        var self = Instance;
        if (!self.pools.TryGetValue(prefab, out var pool))
        {
            pool = new Pool { prefab = prefab };
            self.pools[prefab] = pool;
        }
        foreach (var gone in pool.parked.FindAll(go => !go))
        {
            pool.parked.Remove(gone);
            self.owners.Remove(gone);
        }
        while (pool.parked.Count < initialPoolSize)
        {
            var clone = Instantiate(prefab, self.transform);
            self.owners[clone] = pool;
            self.Park(clone, pool);
        }
    }

    /// <summary>A parked clone of the prefab, or a new one when none is left, put under parent
    /// with the prefab's local position, rotation and scale, and made active. A prefab with no
    /// pool gives a plain clone that Recycle destroys.</summary>
    internal static GameObject Spawn(GameObject prefab, Transform parent)
    {
        var self = Instance;
        if (!self.pools.TryGetValue(prefab, out var pool))
        {
            var plain = Instantiate(prefab, parent);
            plain.SetActive(true);
            return plain;
        }
        GameObject clone = null;
        while (clone == null && pool.parked.Count > 0)
        {
            clone = pool.parked[pool.parked.Count - 1];
            pool.parked.RemoveAt(pool.parked.Count - 1);
            if (clone == null)
            {
                self.owners.Remove(clone);
            }
        }
        if (clone == null)
        {
            clone = Instantiate(prefab, parent);
            self.owners[clone] = pool;
        }
        else
        {
            var t = clone.transform;
            t.SetParent(parent, false);
            t.localPosition = prefab.transform.localPosition;
            t.localRotation = prefab.transform.localRotation;
            t.localScale = prefab.transform.localScale;
        }
        pool.spawned.Add(clone);
        clone.SetActive(true);
        return clone;
    }

    /// <summary>Parks a spawned clone back in its pool; an object no pool made is destroyed.</summary>
    internal static void Recycle(GameObject obj)
    {
        if (!obj)
        {
            return;
        }
        var self = Instance;
        if (!self.owners.TryGetValue(obj, out var pool))
        {
            Destroy(obj);
            return;
        }
        if (pool.spawned.Remove(obj))
        {
            self.Park(obj, pool);
        }
    }

    /// <summary>Parks the object in the given prefab's pool, whichever pool it came from.</summary>
    internal static void Recycle(GameObject prefab, GameObject obj)
    {
        if (!obj)
        {
            return;
        }
        var self = Instance;
        if (!self.pools.TryGetValue(prefab, out var pool))
        {
            Recycle(obj);
            return;
        }
        if (self.owners.TryGetValue(obj, out var from))
        {
            if (from.parked.Contains(obj))
            {
                return;
            }
            from.spawned.Remove(obj);
        }
        self.owners[obj] = pool;
        self.Park(obj, pool);
    }

    /// <summary>Parks every spawned clone of the prefab.</summary>
    internal static void RecycleAll(GameObject prefab)
    {
        var self = Instance;
        if (!self.pools.TryGetValue(prefab, out var pool))
        {
            return;
        }
        foreach (var obj in pool.spawned.ToArray())
        {
            if (obj)
            {
                Recycle(obj);
            }
            else
            {
                pool.spawned.Remove(obj);
                self.owners.Remove(obj);
            }
        }
    }

    /// <summary>Destroys the parked clones of every prefab with this name and drops them from the
    /// pool, so that later Spawns make fresh clones. Spawned clones are left alone.</summary>
    public static void RemovePooledByName(string prefabName)
    {
        var self = Instance;
        foreach (var pool in self.pools.Values)
        {
            if (pool.prefab.name != prefabName)
            {
                continue;
            }
            foreach (var obj in pool.parked)
            {
                self.owners.Remove(obj);
                Destroy(obj);
            }
            pool.parked.Clear();
        }
    }

    void Park(GameObject obj, Pool pool)
    {
        obj.SetActive(false);
        obj.transform.SetParent(transform, false);
        pool.parked.Add(obj);
    }
}

public static class ObjectPoolExtensions
{
    public static void CreatePool(this GameObject prefab, int initialPoolSize)
    {
        ObjectPool.CreatePool(prefab, initialPoolSize);
    }

    public static void CreatePool<T>(this T prefab, int initialPoolSize) where T : Component
    {
        ObjectPool.CreatePool(prefab.gameObject, initialPoolSize);
    }

    public static GameObject Spawn(this GameObject prefab)
    {
        return ObjectPool.Spawn(prefab, null);
    }

    public static T Spawn<T>(this T prefab) where T : Component
    {
        return ObjectPool.Spawn(prefab.gameObject, null).GetComponent<T>();
    }

    public static T Spawn<T>(this T prefab, Transform parent) where T : Component
    {
        return ObjectPool.Spawn(prefab.gameObject, parent).GetComponent<T>();
    }

    public static void Recycle(this GameObject obj)
    {
        ObjectPool.Recycle(obj);
    }

    public static void Recycle<T>(this T obj) where T : Component
    {
        ObjectPool.Recycle(obj.gameObject);
    }

    public static void Recycle<T>(this T prefab, T obj) where T : Component
    {
        ObjectPool.Recycle(prefab.gameObject, obj.gameObject);
    }

    public static void RecycleAll<T>(this T prefab) where T : Component
    {
        ObjectPool.RecycleAll(prefab.gameObject);
    }
}
