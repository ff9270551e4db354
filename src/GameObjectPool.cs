/*
 * Keeps instances of one prefab under a shared parent and treats any instance not active in the
 * hierarchy as free. PooledObject activates and returns the first free instance in list order, or
 * instantiates and appends a new one when none is free. Reset and ReturnToPool hand instances back
 * by deactivating them, and Clear destroys them all.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameObjectPool {

	public List<GameObject> pooledObjects;
	private GameObject sourcePrefab;
	public Transform parentTransform;

	public GameObjectPool (GameObject prefab, int defaultAmount, Transform parent)
	{
		parentTransform = parent;
		sourcePrefab = prefab;
		pooledObjects = new List<GameObject>();

		// Pre-creates defaultAmount instances and deactivates each so they start free; zero or a
		// negative amount leaves the pool empty.
		for (int i = 0; i < defaultAmount; i++)
		{
			GameObject newObject = NewObjectInstance();
			pooledObjects.Add(newObject);
			newObject.SetActive(false);
		}
	}

	public void Clear()
	{
		foreach (GameObject pooledObject in pooledObjects)
		{
			Object.Destroy(pooledObject);
		}
		pooledObjects.Clear();
	}

	public void Reset()
	{
		for (int i = 0; i < pooledObjects.Count; i++)
		{
			pooledObjects[i].SetActive(false);
		}
	}

	public GameObject NewObjectInstance()
	{
		return Object.Instantiate<GameObject>(sourcePrefab, parentTransform);
	}

	public GameObject PooledObject()
	{
		for (int i = 0; i < pooledObjects.Count; i++)
		{
			GameObject pooledObject = pooledObjects[i];

			if (!pooledObject.activeInHierarchy)
			{
				pooledObject.SetActive(true);
				return pooledObject;
			}
		}

        GameObject newObject = NewObjectInstance();
		pooledObjects.Add(newObject);
		return newObject;
	}

	public IEnumerator<GameObject> GetEnumerator()
	{
		foreach (GameObject pooledObject in pooledObjects)
		{
			yield return pooledObject;
		}
	}

	public void ReturnToPool(int index)
	{
		if (index < pooledObjects.Count)
		{
			pooledObjects[index].SetActive(false);
		}
	}

}
