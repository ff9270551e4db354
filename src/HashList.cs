using System.Collections.Generic;

/// <summary>
/// A set that keeps the order items were added in, so items can also be read by index.
/// </summary>
public class HashList<T>
{
	public HashSet<T> hashSet = new HashSet<T>();
	private List<T> list = new List<T>();

	public int Count
	{
		get { return list.Count; }
	}

	/// <summary>
	/// An item already held is not added again.
	/// </summary>
	public void Add(T item)
	{
		if (hashSet.Add(item))
		{
			list.Add(item);
		}
	}

	public T ItemAtIndex(int index)
	{
		return list[index];
	}

	public void Clear()
	{
		hashSet.Clear();
		list.Clear();
	}
}
