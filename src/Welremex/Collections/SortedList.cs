using System;
using System.Collections.Generic;

namespace Welremex.Collections
{
	/// <summary>
	/// Key/value pairs kept sorted by key with the given comparison; duplicate keys are allowed through Add.
	/// Not thread-safe.
	/// </summary>
	public class SortedList<K, V>
	{
		readonly List<K> keys;
		readonly List<V> values;
		readonly Comparison<K> comparison;

		public SortedList(int capacity, Comparison<K> comparison)
		{
			keys = new List<K>(capacity);
			values = new List<V>(capacity);
			this.comparison = comparison;
		}

		public int Count
		{
			get { return keys.Count; }
		}

		/// <summary>
		/// Inserts the pair after any pairs with an equal key.
		/// </summary>
		public void Add(K key, V value)
		{
			int i = UpperBound(key);
			keys.Insert(i, key);
			values.Insert(i, value);
		}

		/// <summary>
		/// Inserts the pair unless an equal key is already present; returns whether it was added.
		/// </summary>
		public bool AddIfUnique(K key, V value)
		{
			int i = UpperBound(key);
			if (i > 0 && comparison(keys[i - 1], key) == 0)
			{
				return false;
			}
			keys.Insert(i, key);
			values.Insert(i, value);
			return true;
		}

		/// <summary>
		/// The first index whose key compares greater than key.
		/// </summary>
		int UpperBound(K key)
		{
			int low = 0;
			int high = keys.Count;
			while (low < high)
			{
				int mid = (low + high) / 2;
				if (comparison(keys[mid], key) <= 0)
				{
					low = mid + 1;
				}
				else
				{
					high = mid;
				}
			}
			return low;
		}

		public void RemoveAt(int index)
		{
			keys.RemoveAt(index);
			values.RemoveAt(index);
		}

		public K GetKeyAtIndex(int index)
		{
			return keys[index];
		}

		public V GetValueAtIndex(int index)
		{
			return values[index];
		}

		public void GetAtIndex(int index, out K key, out V value)
		{
			key = keys[index];
			value = values[index];
		}
	}
}
