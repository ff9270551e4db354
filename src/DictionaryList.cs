using System.Collections.Generic;

/// <summary>
/// A list of values per key. GetList gives null for a key never added.
/// </summary>
public class DictionaryList<TKey, TValue>
{
	public Dictionary<TKey, List<TValue>> dictionary;

	public DictionaryList()
	{
		dictionary = new Dictionary<TKey, List<TValue>>();
	}

	public DictionaryList(IEqualityComparer<TKey> comparer)
	{
		dictionary = new Dictionary<TKey, List<TValue>>(comparer);
	}

	public void Add(TKey key, TValue value)
	{
		List<TValue> list;
		if (!dictionary.TryGetValue(key, out list))
		{
			list = new List<TValue>();
			dictionary[key] = list;
		}
		list.Add(value);
	}

	public List<TValue> GetList(TKey key)
	{
		List<TValue> list;
		dictionary.TryGetValue(key, out list);
		return list;
	}
}
