using System.Collections.Generic;

namespace Welremex.Collections
{
	///<summary>
	///Struct wrapper for Dictionary&lt;string, object&gt; that avoids unnecessary allocation unless items get added.
	///</summary>
	public struct BoxedDictionary
	{
		/// <summary>
		/// Stays null until the first Set, so every member handles null. As a struct, a copy made
		/// before that first Set never sees the dictionary it creates.
		/// </summary>
		public Dictionary<string, object> BaseDictionary;

		public int Count
		{
			get { return BaseDictionary == null ? 0 : BaseDictionary.Count; }
		}

		///<summary>
		///Returns a boxed value as the given type. 
		///Throws a KeyNotFoundException if the item is not found.
		///</summary>
		public T Get<T>(string key)
		{
			// With no dictionary yet, a missing key gives default(T) instead of throwing.
			if (BaseDictionary == null)
				return default(T);
			return BaseDictionary[key].ChangeType<T>();
		}

		///<summary>
		///Returns a boxed value as the given type. 
		///Returns the given default value if the item is not found.
		///</summary>
		public T GetOrDefault<T>(string key, T defaultVal)
		{
			T result;
			if (TryGet(key, out result))
				return result;
			return defaultVal;
		}

		///<summary>
		///Test if the dictionary has the specified item as the given type. Returns true if the item is found.
		///</summary>
		public bool TryGet<T>(string key, out T val)
		{
			if (BaseDictionary == null)
			{
				val = default(T);
				return false;
			}
			object tempVal;
			if (BaseDictionary.TryGetValue(key, out tempVal)) // This is safer than ContainsKey followed by a get
			{
				// An unboxing cast needs the exact stored type, so an int stored and read as long
				// throws InvalidCastException.
				val = (T)tempVal;
				return true;
			}
			val = default(T);
			return false;
		}

		///<summary>
		///Returns true if the dictionary contains the given key.
		///</summary>
		public bool Contains(string key)
		{
			return (BaseDictionary != null) && BaseDictionary.ContainsKey(key);
		}

		///<summary>
		///Removes the item with the given key from the dictionary. Returns true if it is found and successfully removed.
		///</summary>
		public bool Remove(string key)
		{
			return (BaseDictionary != null) && BaseDictionary.Remove(key);
		}

		///<summary>
		///Adds an item to the dictionary with a given key. If the item is already in the dictionary then it is overwritten.
		///</summary>
		public void Set<T>(string key, T val)
		{
			if (BaseDictionary == null)
				BaseDictionary = new Dictionary<string, object>(5);
			BaseDictionary[key] = val;
		}
	}
}
