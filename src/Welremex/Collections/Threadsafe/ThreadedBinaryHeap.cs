using System;

namespace Welremex.Collections.Threadsafe
{
	/// <summary>
	/// A BinaryHeap whose every operation runs under a lock.
	/// </summary>
	public class ThreadedBinaryHeap<K, V>
	{
		readonly BinaryHeap<K, V> heap;
		readonly object sync = new object();

		public ThreadedBinaryHeap(int capacity, Func<K, K, bool> isLess)
		{
			heap = new BinaryHeap<K, V>(capacity, isLess);
		}

		public int Count
		{
			get { lock (sync) { return heap.Count; } }
		}

		public int Capacity
		{
			get { lock (sync) { return heap.Capacity; } }
		}

		public void Add(K key, V value)
		{
			lock (sync)
			{
				heap.Add(key, value);
			}
		}

		/// <summary>
		/// Removes and returns the value with the lowest key. Throws InvalidOperationException when empty.
		/// </summary>
		public V ExtractValueMin()
		{
			lock (sync)
			{
				return heap.ExtractValueMin();
			}
		}

		public bool TryExtractKeyValueMin(out K key, out V value)
		{
			lock (sync)
			{
				return heap.TryExtractKeyValueMin(out key, out value);
			}
		}

		/// <summary>
		/// Moves every value into destination, keyed anew by getKey; this heap is left empty.
		/// Holds this heap's lock, then destination's.
		/// </summary>
		public void RecalculateTo(ThreadedBinaryHeap<K, V> destination, Func<V, K> getKey)
		{
			lock (sync)
			{
				lock (destination.sync)
				{
					for (int i = 0; i < heap.Count; i++)
					{
						V value = heap.PeekValueAtIndex(i);
						destination.heap.Add(getKey(value), value);
					}
					heap.Clear();
				}
			}
		}

		/// <summary>
		/// Lowers the storage size to capacity, or to Count if more are stored.
		/// </summary>
		public void ShrinkCapacity(int capacity)
		{
			lock (sync)
			{
				heap.ShrinkCapacity(capacity);
			}
		}
	}
}
