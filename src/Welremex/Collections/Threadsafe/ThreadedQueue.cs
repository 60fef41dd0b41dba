using System.Collections.Generic;

namespace Welremex.Collections.Threadsafe
{
	/// <summary>
	/// A first-in first-out queue whose every operation runs under a lock.
	/// </summary>
	public class ThreadedQueue<T>
	{
		readonly Queue<T> queue;

		public ThreadedQueue(int capacity)
		{
			queue = new Queue<T>(capacity);
		}

		public int Count
		{
			get { lock (queue) { return queue.Count; } }
		}

		public void Enqueue(T item)
		{
			lock (queue)
			{
				queue.Enqueue(item);
			}
		}

		/// <summary>
		/// Removes and returns the oldest item. Throws InvalidOperationException when empty.
		/// </summary>
		public T Dequeue()
		{
			lock (queue)
			{
				return queue.Dequeue();
			}
		}

		public void Clear()
		{
			lock (queue)
			{
				queue.Clear();
			}
		}
	}
}
