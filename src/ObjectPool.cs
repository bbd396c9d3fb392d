using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pools of inactive copies per prefab. Spawn takes a free copy or makes one; Recycle returns a
/// pooled object to its pool, and destroys an object that came from no pool.
/// </summary>
public static class ObjectPool
{
    static Dictionary<GameObject, List<GameObject>> pooledObjects = new Dictionary<GameObject, List<GameObject>>();
    static Dictionary<GameObject, GameObject> spawnedObjects = new Dictionary<GameObject, GameObject>();

    public static void CreatePool(this GameObject prefab)
    {
        CreatePool(prefab, 0);
    }

    public static void CreatePool(this GameObject prefab, int initialPoolSize)
    {
        if (prefab == null || pooledObjects.ContainsKey(prefab))
            return;

        List<GameObject> list = new List<GameObject>();
        pooledObjects.Add(prefab, list);
        for (int i = 0; i < initialPoolSize; i++)
        {
            GameObject obj = Object.Instantiate(prefab);
            obj.SetActive(false);
            list.Add(obj);
            spawnedObjects[obj] = prefab;
        }
    }

    public static GameObject Spawn(this GameObject prefab, Vector3 position)
    {
        return Spawn(prefab, position, prefab.transform.rotation);
    }

    public static GameObject Spawn(this GameObject prefab, Vector3 position, Quaternion rotation)
    {
        CreatePool(prefab);
        List<GameObject> list = pooledObjects[prefab];

        GameObject obj = null;
        while (list.Count > 0 && obj == null)
        {
            obj = list[list.Count - 1];
            list.RemoveAt(list.Count - 1);
        }

        if (obj == null)
        {
            obj = Object.Instantiate(prefab, position, rotation);
            spawnedObjects[obj] = prefab;
            return obj;
        }

        obj.transform.SetParent(null);
        obj.transform.position = position;
        obj.transform.rotation = rotation;
        obj.SetActive(true);
        return obj;
    }

    public static void Recycle(this GameObject obj)
    {
        GameObject prefab;
        if (!spawnedObjects.TryGetValue(obj, out prefab))
        {
            Object.Destroy(obj);
            return;
        }

        List<GameObject> list = pooledObjects[prefab];
        if (list.Contains(obj))
            return;

        obj.SetActive(false);
        obj.transform.SetParent(null);
        list.Add(obj);
    }

    /// <summary>
    /// Shows a scene object that is not taken from a pool, such as a HUD bar.
    /// </summary>
    public static void Initialise(this GameObject obj)
    {
        obj.SetActive(true);
    }
}
