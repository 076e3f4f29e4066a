// Stand-in for the SimplePool script (written for this project, not its code): Spawn reuses an
// inactive instance of the prefab when there is one, Despawn makes an instance inactive for reuse.
using System.Collections.Generic;
using UnityEngine;

public static class SimplePool
{
    static readonly Dictionary<GameObject, Stack<GameObject>> pools = new Dictionary<GameObject, Stack<GameObject>>();
    static readonly Dictionary<GameObject, GameObject> prefabs = new Dictionary<GameObject, GameObject>();

    public static GameObject Spawn(GameObject prefab, Vector3 pos, Quaternion rot)
    {
        if (!pools.TryGetValue(prefab, out var pool))
            pools[prefab] = pool = new Stack<GameObject>();
        GameObject obj = null;
        // Instances destroyed with their scene compare equal to null and are passed over.
        while (obj == null && pool.Count > 0)
            obj = pool.Pop();
        if (obj == null)
        {
            obj = Object.Instantiate(prefab, pos, rot);
            prefabs[obj] = prefab;
            return obj;
        }
        obj.transform.position = pos;
        obj.SetActive(true);
        return obj;
    }

    /// <summary>An object that no pool spawned is destroyed.</summary>
    public static void Despawn(GameObject obj)
    {
        if (!prefabs.TryGetValue(obj, out var prefab))
        {
            Object.Destroy(obj);
            return;
        }
        obj.SetActive(false);
        pools[prefab].Push(obj);
    }
}
