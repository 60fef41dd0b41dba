// Stand-in of Unity's engine API: UnityEngine.Transform, the parent/child hierarchy and position of a GameObject.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		internal Transform parentTransform;
		internal List<Transform> children = new List<Transform>();

		internal Transform()
		{
		}

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value); }
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public Transform GetChild(int index)
		{
			// An out-of-range index throws the List's ArgumentOutOfRangeException here, unlike
			// Unity, which throws a UnityException for a child index out of bounds.
			return children[index];
		}

		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
			set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
			set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
		}

		public Vector3 localEulerAngles
		{
			get { return localRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
		{
			this.position = position;
			this.rotation = rotation;
		}

		public void LookAt(Vector3 worldPosition)
		{
			LookAt(worldPosition, Vector3.up);
		}

		// Turns the forward axis at the point, the up axis towards worldUp.
		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 dir = worldPosition - position;
			if (dir.sqrMagnitude > 0f)
				rotation = Quaternion.LookRotation(dir, worldUp);
		}

		public Vector3 InverseTransformDirection(Vector3 direction)
		{
			return Quaternion.Inverse(rotation) * direction;
		}

		// Moves this transform to the end of its parent's children.
		public void SetAsLastSibling()
		{
			if (parentTransform == null)
				return;
			parentTransform.children.Remove(this);
			parentTransform.children.Add(this);
		}

		public void SetParent(Transform parent)
		{
			SetParent(parent, true);
		}

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			// Any parent is taken in this stub, including this transform or one of its
			// descendants, unlike Unity, which refuses a parent that would make a cycle.
			Reparent(parent, worldPositionStays);
			gameObject.RefreshTree();
		}

		internal void Reparent(Transform newParent, bool worldPositionStays)
		{
			Vector3 pos = position;
			Quaternion rot = rotation;
			LoadedScene scene = gameObject.RootScene;
			if (parentTransform != null)
				parentTransform.children.Remove(this);
			parentTransform = newParent;
			if (newParent != null)
				newParent.children.Add(this);
			else
				gameObject.sceneOf = scene;
			// Only world position and rotation are kept here, unlike Unity, which also changes
			// localScale so that the world scale stays the same.
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
			}
		}

		internal Vector3 TransformPoint(Vector3 p)
		{
			Vector3 inParent = localPosition + localRotation * Vector3.Scale(localScale, p);
			return parentTransform == null ? inParent : parentTransform.TransformPoint(inParent);
		}

		internal Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 inParent = parentTransform == null ? p : parentTransform.InverseTransformPoint(p);
			Vector3 v = Quaternion.Inverse(localRotation) * (inParent - localPosition);
			return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
		}

		internal override void Attach(GameObject go)
		{
			parentTransform = null;
			children = new List<Transform>();
			base.Attach(go);
			go.transformComponent = this;
		}

		// Puts t in this transform's place (same GameObject, parent, children and pose).
		internal void ReplaceWith(Transform t)
		{
			t.localPosition = localPosition;
			t.localRotation = localRotation;
			t.localScale = localScale;
			t.parentTransform = parentTransform;
			t.children = children;
			if (parentTransform != null)
				parentTransform.children[parentTransform.children.IndexOf(this)] = t;
			foreach (Transform child in children)
				child.parentTransform = t;
			t.MoveTo(gameObject, gameObject.components.IndexOf(this));
			gameObject.transformComponent = t;
			parentTransform = null;
			children = new List<Transform>();
			destroyed = true;
		}

		internal override void DestroyNow()
		{
			if (parentTransform != null)
				parentTransform.children.Remove(this);
			parentTransform = null;
			base.DestroyNow();
		}
	}
}
