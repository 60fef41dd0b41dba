using System.Collections.Generic;

namespace Welremex.Collections.Threadsafe
{
	/// <summary>
	/// A hash set whose every operation runs under a lock.
	/// </summary>
	public class ThreadedHashSet<T>
	{
		readonly HashSet<T> set;

		public ThreadedHashSet(int capacity)
		{
			set = new HashSet<T>(capacity);
		}

		/// <summary>
		/// Returns false if the item was already present.
		/// </summary>
		public bool Add(T item)
		{
			lock (set)
			{
				return set.Add(item);
			}
		}
	}
}
