// Stand-in of Unity's engine API: UnityEngine.GameObject, a named, activatable holder of components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal Transform transformComponent;
		internal bool isAsset;
		internal LoadedScene sceneOf;
		bool active = true;

		/// <summary>
		/// Any int is stored here, unlike Unity, which accepts only layers 0 to 31 and logs an
		/// error for any other value.
		/// </summary>
		public int layer { get; set; }
		/// <summary>
		/// Any string is accepted as a tag in this stub, unlike Unity, which throws when the tag is
		/// not defined in the project's tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		// The scene of the hierarchy's root, as in Unity.
		internal LoadedScene RootScene
		{
			get
			{
				Transform t = transformComponent;
				while (t.parent != null)
					t = t.parent;
				return t.gameObject.sceneOf;
			}
		}

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, false)
		{
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components)
				AddComponent(t);
		}

		GameObject(string name, bool bare)
		{
			this.name = name;
			PlayerLoopHost.Register(this);
			if (!bare)
				new Transform().Attach(this);
		}

		public Transform transform
		{
			get { return transformComponent; }
		}

		public bool activeSelf
		{
			get { return active; }
		}

		public bool activeInHierarchy
		{
			get { return active && (transformComponent.parent == null || transformComponent.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if (active == value)
				return;
			active = value;
			RefreshTree();
		}

		// A cube of size 1 with its mesh, a renderer with the default material, and a box collider.
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			go.AddComponent<MeshFilter>().sharedMesh = Mesh.Cube();
			go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
			go.AddComponent<BoxCollider>();
			return go;
		}

		public static GameObject Find(string name)
		{
			return PlayerLoopHost.FindGameObject(name);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (GetComponent(r.m_Type0) == null)
					AddComponent(r.m_Type0);
			}
			if (typeof(Transform).IsAssignableFrom(componentType))
			{
				// A GameObject has one transform; adding a RectTransform replaces the plain one.
				if (componentType.IsInstanceOfType(transformComponent))
					return null;
				Transform t = (Transform)Activator.CreateInstance(componentType, true);
				transformComponent.ReplaceWith(t);
				return t;
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.Attach(this);
			if (c is MonoBehaviour m)
				m.Refresh();
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType(c))
					return c;
			}
			return null;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
			{
				if (c is T t)
					return t;
			}
			return default(T);
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			if (!includeInactive && !activeInHierarchy)
				return default(T);
			T found = GetComponent<T>();
			if (found != null)
				return found;
			foreach (Transform child in transformComponent.children)
			{
				found = child.gameObject.GetComponentInChildren<T>(includeInactive);
				if (found != null)
					return found;
			}
			return default(T);
		}

		// This object's and its descendants' components of type T, depth first.
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			CollectInChildren(found, includeInactive);
			return found.ToArray();
		}

		void CollectInChildren<T>(List<T> found, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
				return;
			foreach (Component c in components)
			{
				if (c is T t)
					found.Add(t);
			}
			foreach (Transform child in transformComponent.children)
				child.gameObject.CollectInChildren(found, includeInactive);
		}

		// Sends Awake/OnEnable/OnDisable to the behaviours whose active state changed.
		internal void RefreshTree()
		{
			foreach (Component c in components.ToArray())
			{
				if (c is MonoBehaviour m)
					m.Refresh();
			}
			foreach (Transform child in transformComponent.children.ToArray())
				child.gameObject.RefreshTree();
		}

		internal GameObject CloneTree(Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(name, true);
			copy.active = active;
			copy.layer = layer;
			copy.tag = tag;
			map[this] = copy;
			foreach (Component c in components)
			{
				Component cc = (Component)c.CloneObject();
				cc.Attach(copy);
				map[c] = cc;
			}
			foreach (Transform child in transformComponent.children)
				child.gameObject.CloneTree(map).transform.Reparent(copy.transform, false);
			return copy;
		}

		internal override void DestroyNow()
		{
			if (destroyed)
				return;
			foreach (Transform child in transformComponent.children.ToArray())
				child.gameObject.DestroyNow();
			for (int i = components.Count - 1; i >= 0; i--)
			{
				if (i < components.Count && !components[i].destroyed)
					components[i].DestroyNow();
			}
			base.DestroyNow();
		}
	}
}

namespace UnityEngine
{
	public enum PrimitiveType
	{
		/// <summary>
		/// Only Cube is defined in this stub, unlike Unity, whose PrimitiveType also has Sphere,
		/// Capsule, Cylinder, Plane and Quad; CreatePrimitive always builds a cube.
		/// </summary>
		Cube = 3
	}
}
