using System.Collections.Generic;

namespace Welremex
{
	/// <summary>
	/// A pooled reference holder for a value, so callbacks can change the value in place (item1 is a
	/// field).
	/// </summary>
	public class Box<T>
	{
		static readonly Stack<Box<T>> pool = new Stack<Box<T>>();

		public T item1;

		public static Box<T> CreatePooled(T item)
		{
			Box<T> box = null;
			lock (pool)
			{
				if (pool.Count > 0)
				{
					box = pool.Pop();
				}
			}
			if (box == null)
			{
				box = new Box<T>();
			}
			box.item1 = item;
			return box;
		}

		public static void ReturnPooled(Box<T> box)
		{
			box.item1 = default(T);
			lock (pool)
			{
				pool.Push(box);
			}
		}
	}
}
