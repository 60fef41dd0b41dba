using System;
using System.Collections.Generic;

namespace Welremex.Collections.Threadsafe
{
	/// <summary>
	/// A list whose every operation runs under a lock.
	/// </summary>
	public class ThreadedList<T>
	{
		List<T> items;
		List<T> spare;
		readonly object sync = new object();

		public ThreadedList(int capacity)
		{
			items = new List<T>(capacity);
		}

		public int Count
		{
			get { lock (sync) { return items.Count; } }
		}

		/// <summary>
		/// Adds the item unless an equal one is in the list; returns whether it was added.
		/// </summary>
		public bool TryAddUnique(T item)
		{
			lock (sync)
			{
				if (items.Contains(item))
				{
					return false;
				}
				items.Add(item);
				return true;
			}
		}

		/// <summary>
		/// Takes every item out of the list, then calls action on each outside the lock,
		/// so action may add to this list again.
		/// </summary>
		public void ForeachAndClear(Action<T> action)
		{
			List<T> taken;
			lock (sync)
			{
				taken = items;
				items = spare ?? new List<T>(taken.Capacity);
				spare = null;
			}
			try
			{
				for (int i = 0; i < taken.Count; i++)
				{
					action(taken[i]);
				}
			}
			finally
			{
				taken.Clear();
				lock (sync)
				{
					spare = taken;
				}
			}
		}
	}
}
