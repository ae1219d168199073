/*
 * Reuses inactive copies of prefabs instead of creating new ones, grouping them in lists keyed by
 * name. SpawnObject first asks Recycle for an inactive copy and instantiates only when none
 * exists. ReleaseObject deactivates tracked objects and then trims inactive extras beyond
 * PoolSize; untracked objects are destroyed. A clone's name must stay equal to its prefab's name,
 * or release will not find it.
 */
using System;
using System.Collections.Generic;
using TelreVo.Ninja.Game.Shared;
using UnityEngine;

public class ObjectPool : MonoBehaviour
{
	public int PoolSize = 15;
    public static ObjectPool Instance { get; set; }

    private Dictionary<string, List<GameObject>> pool;

	void Awake()
	{
		if(ObjectPool.Instance == null)
		{
			ObjectPool.Instance = this;
		}
		else
		{
			UniversalLogger.LogError("More than 1 instance of "+gameObject.name);
		}

		// The dictionary is built even on a duplicate instance, so that instance can still be used
		// directly.
		pool = new Dictionary<string, List<GameObject>>();
	}

    public GameObject SpawnObject(GameObject prefab, Vector3 position, Transform parent = null)
    {
        GameObject obj = Recycle(prefab);

        if(obj == null)
        {
            obj = Instantiate(prefab, position, prefab.transform.rotation) as GameObject;

            string prefabName = prefab.name;

            // Instantiate names the copy after the prefab with a suffix added; resetting it lets
            // ReleaseObject and Recycle find the list by name.
            obj.name = prefabName;

            List<GameObject> objectList;
			
			if(!pool.TryGetValue(prefabName, out objectList))
			{
                objectList = new List<GameObject>(PoolSize);
				pool[prefabName] = objectList;
            }

            objectList.Add(obj);
		}
		else
		{
            Transform transform = obj.transform;

			transform.position = position;
            // A recycled object takes the prefab's rotation again, matching what a fresh
            // Instantiate gives.
            transform.rotation = prefab.transform.rotation;
			
            obj.SetActive(true);
		}

        if(parent != null)
        {
            // A recycled object was detached on release, so it stays at the scene root unless a
            // parent is passed.
            obj.transform.parent = parent;
        }
		
		return obj;
    }

	public void ReleaseObject(GameObject obj)
	{
		List<GameObject> objectList;

		if(pool.TryGetValue(obj.name, out objectList) && objectList.Contains(obj))
		{
			obj.transform.parent = null;
			obj.SetActive(false);

			// A negative or zero excess does nothing; for example, with PoolSize 15 and 18 tracked
			// objects, up to 3 inactive ones are purged.
			Purge(objectList, objectList.Count - PoolSize);
		}
		else	//  Missing object from the pool
		{
			DestroyObject(obj);
		}
	}

	private void Purge(List<GameObject> objects, int count)
	{
		int purgeCount = 0;
		
		if(count <= 0) return;

		// Scans from the end so RemoveAt does not shift the entries still to be checked, and
		// destroyed entries (null in Unity) are dropped too.
		for(int index = objects.Count - 1; index >= 0; index--)
		{
			if(objects[index] == null || !objects[index].activeSelf)
			{
				DestroyObject(objects[index]);

				objects.RemoveAt(index);

				purgeCount++;
			}

			if(purgeCount == count) break;
		}
	}

    private GameObject Recycle(GameObject prefab)
    {
        List<GameObject> objectList;

        bool found = pool.TryGetValue(prefab.name, out objectList);

        if(!found) return null;

        // Returns the first live inactive entry, or null when every copy is in use.
        return objectList.Find(e => e != null && !e.activeSelf);
    }
}
