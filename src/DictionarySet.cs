using System.Collections.Generic;

/// <summary>
/// A set of values per key. GetList gives null for a key never added or initialized.
/// </summary>
public class DictionarySet<TKey, TValue>
{
	public Dictionary<TKey, HashSet<TValue>> dictionary;

	public DictionarySet()
	{
		dictionary = new Dictionary<TKey, HashSet<TValue>>();
	}

	public DictionarySet(IEqualityComparer<TKey> comparer)
	{
		dictionary = new Dictionary<TKey, HashSet<TValue>>(comparer);
	}

	public HashSet<TValue> InitializeList(TKey key)
	{
		HashSet<TValue> set;
		if (!dictionary.TryGetValue(key, out set))
		{
			set = new HashSet<TValue>();
			dictionary[key] = set;
		}
		return set;
	}

	public void Add(TKey key, TValue value)
	{
		InitializeList(key).Add(value);
	}

	public void Remove(TKey key, TValue value)
	{
		HashSet<TValue> set;
		if (dictionary.TryGetValue(key, out set))
		{
			set.Remove(value);
		}
	}

	public HashSet<TValue> GetList(TKey key)
	{
		HashSet<TValue> set;
		dictionary.TryGetValue(key, out set);
		return set;
	}

	/// <summary>
	/// True when any key's set holds the value.
	/// </summary>
	public bool Contains(TValue value)
	{
		foreach (HashSet<TValue> set in dictionary.Values)
		{
			if (set.Contains(value))
			{
				return true;
			}
		}
		return false;
	}

	public void Clear()
	{
		dictionary.Clear();
	}
}
