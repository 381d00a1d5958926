/*
 * Keeps a registry of object pools keyed by PoolId behind a lazily created shared instance, and
 * passes spawn and destroy requests on to the pool registered under the given id. Creating a pool
 * under an id already in use clears and replaces the old pool. A pool made without a root gets a
 * new parent GameObject named after its id. RemovePool and Clear call Clear on each affected pool
 * before dropping it from the dictionary, while Reset keeps every pool and resets each one in
 * place.
 */
using UnityEngine;
using System.Collections.Generic;
using Object = System.Object;

public class ObjectPoolManager
{
    Dictionary<PoolId, ObjectPool> pools;

    public ObjectPoolManager()
    {
        pools = new Dictionary<PoolId, ObjectPool>();
    }

    private static ObjectPoolManager instance = null;
    /// <summary>
    /// Built on first read. The constructor is public, so separately built managers still hold
    /// their own dictionaries apart from this one.
    /// </summary>
    public static ObjectPoolManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ObjectPoolManager();
            }
            return instance;
        }
    }
    
    public ObjectPool CreatePool(PoolId index, GameObject prefab, GameObject root, int capacity)
    {
        // The old pool is cleared and removed first, so the pools.Add below never meets a
        // duplicate key.
        if (pools.ContainsKey(index))
        {
            RemovePool(index);
        }

        // If the root game object reference that is provided is NULL, create a new one
        if (root == null)
        {
            root = new GameObject();
            root.name = "ObjectPool_" + index;
        }

        ObjectPool pool = new ObjectPool(prefab, root.transform, capacity);
        pools.Add(index, pool);

        return pool;
    }
    public ObjectPool CreatePool(PoolId index, GameObject prefab, int capacity)
    {
        return CreatePool(index, prefab, null, capacity);
    }

    public void RemovePool(PoolId index)
    {
        if (pools.ContainsKey(index))
        {
            ObjectPool pool = pools[index];
            pool.Clear();

            pools.Remove(index);
        }
    }

    public void Clear()
    {
        foreach (KeyValuePair<PoolId, ObjectPool> p in pools)
        {
            ObjectPool pool = p.Value;
            pool.Clear();
        }

        pools.Clear();
    }

    public void Reset()
    {
        foreach (KeyValuePair<PoolId, ObjectPool> p in pools)
        {
            ObjectPool pool = p.Value;
            pool.Reset();
        }
    }

    public ObjectPool GetPool(PoolId index)
    {
        if (pools.ContainsKey(index))
        {
            return pools[index];
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// GetPool returns null for an unregistered id, so Spawn and Destroy then throw a
    /// NullReferenceException instead of returning.
    /// </summary>
    public GameObject Spawn(PoolId index, Vector3 position, Quaternion rotation, bool create_new_one = true)
    {
        return GetPool(index).Spawn(position, rotation, create_new_one);
    }

    public void Destroy(PoolId index, GameObject obj)
    {
        GetPool(index).Destroy(obj);
    }
}
