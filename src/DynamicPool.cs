using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pool of prefab instances carrying the component T. Objects in use are kept by instance id in
/// inUseObjects; returned objects are deactivated and handed out again before new ones are made.
/// While the pool is locked (its in-use objects being iterated), returns wait until it is unlocked.
/// </summary>
public class DynamicPool<T> where T : Component
{
	public Dictionary<int, T> inUseObjects = new Dictionary<int, T>();
	private List<T> pooledObjects = new List<T>();
	private Stack<T> freeObjects = new Stack<T>();
	private List<T> pendingReturns = new List<T>();
	private bool isLocked;
	private GameObject sourcePrefab;
	private Transform parentTransform;

	public DynamicPool(GameObject prefab, int defaultAmount, Transform parent)
	{
		sourcePrefab = prefab;
		parentTransform = parent;
		for (int i = 0; i < defaultAmount; i++)
		{
			T newObject = NewObjectInstance();
			newObject.gameObject.SetActive(false);
			freeObjects.Push(newObject);
		}
	}

	private T NewObjectInstance()
	{
		T newObject = Object.Instantiate(sourcePrefab, parentTransform).GetComponent<T>();
		pooledObjects.Add(newObject);
		return newObject;
	}

	/// <summary>
	/// Hands out a free object, activated, or a new one when none is free.
	/// </summary>
	public T PooledObject()
	{
		T pooledObject = freeObjects.Count > 0 ? freeObjects.Pop() : NewObjectInstance();
		pooledObject.gameObject.SetActive(true);
		inUseObjects[pooledObject.GetInstanceID()] = pooledObject;
		return pooledObject;
	}

	/// <summary>
	/// False when the object is not in use from this pool.
	/// </summary>
	public bool TryReturnToPool(T pooledObject)
	{
		if (!inUseObjects.ContainsKey(pooledObject.GetInstanceID()))
		{
			return false;
		}
		if (isLocked)
		{
			if (!pendingReturns.Contains(pooledObject))
			{
				pendingReturns.Add(pooledObject);
			}
			return true;
		}
		inUseObjects.Remove(pooledObject.GetInstanceID());
		pooledObject.gameObject.SetActive(false);
		freeObjects.Push(pooledObject);
		return true;
	}

	public void SetObjectLock(bool locked)
	{
		isLocked = locked;
		if (!locked)
		{
			foreach (T pooledObject in pendingReturns)
			{
				TryReturnToPool(pooledObject);
			}
			pendingReturns.Clear();
		}
	}

	/// <summary>
	/// Returns every object in use to the pool.
	/// </summary>
	public void Reset()
	{
		foreach (T pooledObject in new List<T>(inUseObjects.Values))
		{
			TryReturnToPool(pooledObject);
		}
	}

	/// <summary>
	/// Destroys every object the pool made; the pool starts over empty.
	/// </summary>
	public void Clear()
	{
		foreach (T pooledObject in pooledObjects)
		{
			if (pooledObject != null)
			{
				Object.Destroy(pooledObject.gameObject);
			}
		}
		pooledObjects.Clear();
		freeObjects.Clear();
		inUseObjects.Clear();
		pendingReturns.Clear();
	}

	public IEnumerator<T> GetEnumerator()
	{
		return pooledObjects.GetEnumerator();
	}
}
