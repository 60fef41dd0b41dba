// Stand-in of Unity's engine API: UnityEngine.Object, the base of every engine object (name, Destroy, Instantiate, null checks).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		string objectName = "";

		public virtual string name
		{
			// The name is still returned after the object is destroyed in this stub, unlike Unity,
			// which throws a MissingReferenceException on a destroyed object.
			get { return objectName; }
			set { objectName = value; }
		}

		// A destroyed object equals null, as Unity's native objects do.
		static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = IsNull(a);
			bool bNull = IsNull(b);
			if (aNull || bNull)
				return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return !IsNull(o);
		}

		public override bool Equals(object other)
		{
			return other == null ? IsNull(this) : other is Object o && this == o;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		public static void Destroy(Object obj)
		{
			if (!IsNull(obj))
				PlayerLoopHost.Destroy(obj);
		}

		public HideFlags hideFlags { get; set; }

		public static T Instantiate<T>(T original) where T : Object
		{
			return Instantiate(original, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			T copy = Instantiate(original, null);
			GameObject go = copy is Component c ? c.gameObject : copy as GameObject;
			if (go != null)
				go.transform.SetPositionAndRotation(position, rotation);
			return copy;
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			GameObject source = original is Component c ? c.gameObject : original as GameObject;
			if (source == null)
			{
				T copy = (T)original.CloneObject();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject clone = source.CloneTree(map);
			clone.name = source.name + "(Clone)";
			foreach (Object copied in map.Values)
				RemapFields(copied, map);
			clone.transform.SetParent(parent, false);
			return (T)map[original];
		}

		// A clone's fields that point into the cloned hierarchy point at the copies, as Unity does.
		static void RemapFields(Object copied, Dictionary<Object, Object> map)
		{
			for (Type t = copied.GetType(); t.Assembly != typeof(Object).Assembly; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					if (typeof(Object).IsAssignableFrom(f.FieldType) && f.GetValue(copied) is Object v && map.TryGetValue(v, out Object to))
						f.SetValue(copied, to);
				}
			}
		}

		internal virtual Object CloneObject()
		{
			// MemberwiseClone is shallow and copies every field, unlike Unity's Instantiate, which
			// copies only serialized fields and leaves private non-serialized ones at their
			// defaults. A list field therefore stays shared between the original and the clone
			// here, while Unity gives the clone its own list.
			Object copy = (Object)MemberwiseClone();
			copy.destroyed = false;
			return copy;
		}

		internal virtual void DestroyNow()
		{
			destroyed = true;
		}
	}
}

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSaveInEditor = 4,
		NotEditable = 8,
		DontSaveInBuild = 16,
		DontUnloadUnusedAsset = 32,
		DontSave = 52,
		HideAndDontSave = 61
	}
}
