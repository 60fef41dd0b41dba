using System;

namespace Welremex.Collections
{
	/// <summary>
	/// A binary min-heap of key/value pairs; isLess(a, b) tells whether key a goes before key b.
	/// Not thread-safe. Pairs with equal keys come out in no set order.
	/// </summary>
	public class BinaryHeap<K, V>
	{
		K[] keys;
		V[] values;
		int count;
		readonly Func<K, K, bool> isLess;

		public BinaryHeap(int capacity, Func<K, K, bool> isLess)
		{
			keys = new K[capacity];
			values = new V[capacity];
			this.isLess = isLess;
		}

		public int Count
		{
			get { return count; }
		}

		internal int Capacity
		{
			get { return keys.Length; }
		}

		public void Add(K key, V value)
		{
			if (count == keys.Length)
			{
				int newCapacity = System.Math.Max(4, keys.Length * 2);
				Array.Resize(ref keys, newCapacity);
				Array.Resize(ref values, newCapacity);
			}
			int index = count++;
			while (index > 0)
			{
				int parent = (index - 1) / 2;
				if (!isLess(key, keys[parent]))
				{
					break;
				}
				keys[index] = keys[parent];
				values[index] = values[parent];
				index = parent;
			}
			keys[index] = key;
			values[index] = value;
		}

		/// <summary>
		/// Removes and returns the value with the lowest key. Throws InvalidOperationException when empty.
		/// </summary>
		public V ExtractValueMin()
		{
			if (count == 0)
			{
				throw new InvalidOperationException("The heap is empty");
			}
			V value = values[0];
			RemoveMin();
			return value;
		}

		public bool TryExtractValueMin(out V value)
		{
			K key;
			return TryExtractKeyValueMin(out key, out value);
		}

		internal bool TryExtractKeyValueMin(out K key, out V value)
		{
			if (count == 0)
			{
				key = default(K);
				value = default(V);
				return false;
			}
			key = keys[0];
			value = values[0];
			RemoveMin();
			return true;
		}

		/// <summary>
		/// The lowest key. Throws InvalidOperationException when empty.
		/// </summary>
		public K PeekMinKey()
		{
			if (count == 0)
			{
				throw new InvalidOperationException("The heap is empty");
			}
			return keys[0];
		}

		/// <summary>
		/// Reads the pair stored at index (0 to Count - 1) in heap order, not sorted order.
		/// </summary>
		public void PeekAtIndex(int index, out K key, out V value)
		{
			CheckIndex(index);
			key = keys[index];
			value = values[index];
		}

		public V PeekValueAtIndex(int index)
		{
			CheckIndex(index);
			return values[index];
		}

		public void Clear()
		{
			Array.Clear(keys, 0, count);
			Array.Clear(values, 0, count);
			count = 0;
		}

		/// <summary>
		/// Lowers the storage size to capacity, or to Count if more are stored.
		/// </summary>
		internal void ShrinkCapacity(int capacity)
		{
			int newCapacity = System.Math.Max(count, capacity);
			if (newCapacity < keys.Length)
			{
				Array.Resize(ref keys, newCapacity);
				Array.Resize(ref values, newCapacity);
			}
		}

		void CheckIndex(int index)
		{
			if ((uint)index >= (uint)count)
			{
				throw new ArgumentOutOfRangeException("index");
			}
		}

		void RemoveMin()
		{
			count--;
			K key = keys[count];
			V value = values[count];
			keys[count] = default(K);
			values[count] = default(V);
			if (count == 0)
			{
				return;
			}
			int index = 0;
			while (true)
			{
				int child = index * 2 + 1;
				if (child >= count)
				{
					break;
				}
				if (child + 1 < count && isLess(keys[child + 1], keys[child]))
				{
					child++;
				}
				if (!isLess(keys[child], key))
				{
					break;
				}
				keys[index] = keys[child];
				values[index] = values[child];
				index = child;
			}
			keys[index] = key;
			values[index] = value;
		}
	}
}
