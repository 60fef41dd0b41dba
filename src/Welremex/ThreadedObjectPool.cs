using System;
using System.Collections.Generic;

namespace Welremex
{
	/// <summary>
	/// A thread-safe pool: Get hands out a stored object or a new one from create; Return runs onReturn
	/// on the object and keeps it if fewer than capacity are stored.
	/// </summary>
	public class ThreadedObjectPool<T>
	{
		readonly Stack<T> pool;
		readonly Func<T> create;
		readonly Action<T> onReturn;
		readonly int capacity;

		public ThreadedObjectPool(Func<T> create, int capacity, Action<T> onReturn = null)
		{
			pool = new Stack<T>(capacity);
			this.create = create;
			this.capacity = capacity;
			this.onReturn = onReturn;
		}

		public T Get()
		{
			lock (pool)
			{
				if (pool.Count > 0)
				{
					return pool.Pop();
				}
			}
			return create();
		}

		public void Return(T item)
		{
			if (onReturn != null)
			{
				onReturn(item);
			}
			lock (pool)
			{
				if (pool.Count < capacity)
				{
					pool.Push(item);
				}
			}
		}
	}
}
