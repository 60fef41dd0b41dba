// Stand-in of Unity's engine API: UnityEngine's physics components (Rigidbody, Collider, BoxCollider, Collision), Physics.Raycast against box colliders, Physics.Simulate (bodies fall and move; one with a collider that enters a box collider raises OnCollisionEnter), and LayerMask.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Rigidbody : Component
	{
		internal static readonly List<Rigidbody> live = new List<Rigidbody>();

		public Vector3 velocity { get; set; }
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public bool freezeRotation { get; set; }
		public RigidbodyInterpolation interpolation { get; set; }
		public CollisionDetectionMode collisionDetectionMode { get; set; }

		internal override void Attach(GameObject go)
		{
			base.Attach(go);
			if (!go.isAsset)
				live.Add(this);
		}

		internal override void DestroyNow()
		{
			live.Remove(this);
			base.DestroyNow();
		}
	}

	public class Collider : Component
	{
		internal static readonly List<Collider> live = new List<Collider>();

		public bool enabled { get; set; } = true;

		// The distance along the ray (unit direction) to where it enters the collider; false if it misses or starts inside.
		internal virtual bool Raycast(Vector3 origin, Vector3 direction, out float distance)
		{
			distance = 0f;
			return false;
		}

		internal override void Attach(GameObject go)
		{
			base.Attach(go);
			if (!go.isAsset)
				live.Add(this);
		}

		internal override void DestroyNow()
		{
			live.Remove(this);
			base.DestroyNow();
		}
	}

	public sealed class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		// The ray in the box's local space, against the box's slabs; distances stay world distances.
		internal override bool Raycast(Vector3 origin, Vector3 direction, out float distance)
		{
			distance = 0f;
			Vector3 o = transform.InverseTransformPoint(origin);
			Vector3 d = transform.InverseTransformPoint(origin + direction) - o;
			Vector3 lo = center - size * 0.5f;
			Vector3 hi = center + size * 0.5f;
			float enter = float.NegativeInfinity;
			float exit = float.PositiveInfinity;
			float[] oa = { o.x, o.y, o.z };
			float[] da = { d.x, d.y, d.z };
			float[] la = { lo.x, lo.y, lo.z };
			float[] ha = { hi.x, hi.y, hi.z };
			for (int i = 0; i < 3; i++)
			{
				if (da[i] == 0f)
				{
					if (oa[i] < la[i] || oa[i] > ha[i])
						return false;
					continue;
				}
				float t1 = (la[i] - oa[i]) / da[i];
				float t2 = (ha[i] - oa[i]) / da[i];
				enter = System.Math.Max(enter, System.Math.Min(t1, t2));
				exit = System.Math.Min(exit, System.Math.Max(t1, t2));
			}
			if (enter < 0f || enter > exit)
				return false;
			distance = enter;
			return true;
		}
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public float distance { get; internal set; }
	}

	public static class Physics
	{
		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

		// Moves the non-kinematic bodies of active objects by their velocity, which gravity and drag change; a body with a collider whose move enters an enabled box collider of another active object raises OnCollisionEnter on both objects' scripts (the body moves on).
		public static void Simulate(float step)
		{
			foreach (Rigidbody body in Rigidbody.live)
			{
				if (body.isKinematic || !body.gameObject.activeInHierarchy)
					continue;
				Vector3 v = body.velocity;
				if (body.useGravity)
					v += gravity * step;
				v *= System.Math.Max(0f, 1f - body.drag * step);
				body.velocity = v;
				Vector3 move = v * step;
				bool collides = body.GetComponent<Collider>() != null;
				foreach (Collider c in Collider.live)
				{
					if (collides && c.enabled && c.gameObject != body.gameObject && c.gameObject.activeInHierarchy && c.Raycast(body.transform.position, move.normalized, out float distance) && distance <= move.magnitude)
					{
						CollisionEnter(body.gameObject, c.gameObject, v);
						CollisionEnter(c.gameObject, body.gameObject, v);
					}
				}
				body.transform.position += move;
			}
		}

		static void CollisionEnter(GameObject go, GameObject other, Vector3 relativeVelocity)
		{
			foreach (Component c in go.components.ToArray())
			{
				if (c is MonoBehaviour b && b.Runs)
					b.Send("OnCollisionEnter", new Collision { gameObject = other, relativeVelocity = relativeVelocity });
			}
		}

		// The nearest enabled collider of an active object on a layer of layerMask that the ray enters within maxDistance.
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = default(RaycastHit);
			Vector3 dir = direction.normalized;
			if (dir == Vector3.zero)
				return false;
			bool found = false;
			foreach (Collider c in Collider.live)
			{
				if (!c.enabled || !c.gameObject.activeInHierarchy || (layerMask & (1 << c.gameObject.layer)) == 0)
					continue;
				if (c.Raycast(origin, dir, out float distance) && distance <= maxDistance && (!found || distance < hitInfo.distance))
				{
					found = true;
					hitInfo = new RaycastHit { collider = c, distance = distance };
				}
			}
			return found;
		}
	}

	// What OnCollisionEnter receives.
	public class Collision
	{
		public GameObject gameObject { get; internal set; }
		public Vector3 relativeVelocity { get; internal set; }
	}

	public enum ForceMode
	{
		Force = 0,
		Impulse = 1,
		VelocityChange = 2,
		Acceleration = 5
	}

	public enum RigidbodyInterpolation
	{
		None = 0,
		Interpolate = 1,
		Extrapolate = 2
	}

	public enum CollisionDetectionMode
	{
		Discrete = 0,
		Continuous = 1,
		ContinuousDynamic = 2
	}

	public static class LayerMask
	{
		// The project's layer names: Unity's built-in layers, and NPCRoughCollider (11), the layer of the NPC colliders (ColliderGeneration).
		static readonly Dictionary<string, int> layers = new Dictionary<string, int>
		{
			{ "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }, { "NPCRoughCollider", 11 }
		};

		public static int NameToLayer(string layerName)
		{
			return layers.TryGetValue(layerName, out int layer) ? layer : -1;
		}

		// The mask with the bits of the named layers.
		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string name in layerNames)
			{
				int layer = NameToLayer(name);
				if (layer != -1)
					mask |= 1 << layer;
			}
			return mask;
		}
	}
}
