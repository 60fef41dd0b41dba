// Stand-in of Unity's engine API: UnityEngine.Component and Behaviour, the parts attached to a GameObject.
namespace UnityEngine
{
	public class Component : Object
	{
		public GameObject gameObject { get; private set; }

		public Transform transform
		{
			get { return gameObject.transform; }
		}

		public override string name
		{
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			return gameObject.GetComponentInChildren<T>(includeInactive);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return gameObject.GetComponentsInChildren<T>(includeInactive);
		}

		internal virtual void Attach(GameObject go)
		{
			gameObject = go;
			go.components.Add(this);
		}

		internal void MoveTo(GameObject go, int index)
		{
			gameObject = go;
			go.components[index] = this;
		}

		internal override void DestroyNow()
		{
			gameObject.components.Remove(this);
			base.DestroyNow();
		}
	}

	public class Behaviour : Component
	{
		bool enabledValue = true;

		public bool enabled
		{
			get { return enabledValue; }
			set
			{
				if (enabledValue == value)
					return;
				enabledValue = value;
				EnabledChanged();
			}
		}

		/// <summary>
		/// Empty in this stub; in Unity, enabling or disabling a Behaviour on an active GameObject
		/// calls OnEnable or OnDisable.
		/// </summary>
		internal virtual void EnabledChanged()
		{
		}
	}
}
