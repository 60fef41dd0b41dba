using System;
using System.Collections.Generic;

namespace Welremex.Collections.Threadsafe
{
	/// <summary>
	/// A dictionary whose every operation runs under a lock.
	/// </summary>
	public class ThreadedDictionary<K, V>
	{
		readonly Dictionary<K, V> dictionary;

		public ThreadedDictionary(int capacity)
		{
			dictionary = new Dictionary<K, V>(capacity);
		}

		public int Count
		{
			get { lock (dictionary) { return dictionary.Count; } }
		}

		/// <summary>
		/// A copy of the keys at the time of the call.
		/// </summary>
		public List<K> KeysAsList
		{
			get { lock (dictionary) { return new List<K>(dictionary.Keys); } }
		}

		/// <summary>
		/// Throws ArgumentException if the key is already present.
		/// </summary>
		public void Add(K key, V value)
		{
			lock (dictionary)
			{
				dictionary.Add(key, value);
			}
		}

		public bool Remove(K key)
		{
			lock (dictionary)
			{
				return dictionary.Remove(key);
			}
		}

		public bool TryGetValue(K key, out V value)
		{
			lock (dictionary)
			{
				return dictionary.TryGetValue(key, out value);
			}
		}

		/// <summary>
		/// Calls action on every value while holding the lock; action must not change this dictionary.
		/// </summary>
		public void ForeachValue(Action<V> action)
		{
			lock (dictionary)
			{
				foreach (V value in dictionary.Values)
				{
					action(value);
				}
			}
		}

		/// <summary>
		/// Finds the first value (in enumeration order) for which predicate is true.
		/// </summary>
		public bool TryFindFirstWhere(Func<V, bool> predicate, out V value)
		{
			lock (dictionary)
			{
				foreach (V candidate in dictionary.Values)
				{
					if (predicate(candidate))
					{
						value = candidate;
						return true;
					}
				}
			}
			value = default(V);
			return false;
		}
	}
}
