/*
 * Drives the scene object for one NPC: it instantiates a shared body prefab under one parent
 * object, picks the animator controller, speed and material from the NPC type, and moves the body
 * each frame toward the last position and rotation the network reported. SetPosition and
 * SetNetworkUpdate set that goal, snapping at once when it is far away, and UpdateVisualPosition
 * steps toward it and switches between the walking and standing animation states. OnRagdoll hands
 * the body over to physics, after which the manager no longer updates it.
 */
using System.Collections.Generic;
using System.Linq;
using Client.NPCs;
using ColonySurvival.Client;
using ColonySurvival.Client.Physics;
using UnityEngine;

namespace NPC
{
	public class NPCBody
	{
		private const float BodyHeightOffset = -0.25f;
		#region statics

		/// <summary>
		/// Hashes the animator parameter name once so later SetInteger calls can pass the int ID.
		/// </summary>
		static NPCBody()
		{
			Statics.BodyAnimatorAnimationStateID = Animator.StringToHash("AnimationState");
		}

		static class Statics
		{
			static Transform BodyParent;
			static GameObject BodyPrefab;
			public static int BodyAnimatorAnimationStateID;

			/// <summary>
			/// Loads the prefab and creates the parent lazily; the constructor calls this before
			/// GetNewBody, which needs both.
			/// </summary>
			public static void Check()
			{
				if (BodyPrefab == null)
				{
					BodyPrefab = Resources.Load<GameObject>("GenericBody");
				}

				if (BodyParent == null)
				{
					BodyParent = new GameObject("NPCBody Parent").transform;
				}
			}

			public static GameObject GetNewBody()
			{
				return UnityEngine.Object.Instantiate(BodyPrefab, BodyParent);
			}
		}
		#endregion
		#region private

		readonly GameObject body;
		readonly SkinnedMeshRenderer bodyRenderer;
		readonly Animator bodyAnimator;
		NPCType type = default(NPCType);
		bool animationIsWalking = true;

		float speed;

		double lastUpdate;
		Vector3 selfPosition;
		Quaternion selfRotation;
		Vector3 networkGoalPosition;
		Quaternion networkGoalRotation;

		public List<Transform> ChildsToMoveOnRagdoll;

		#endregion

		public NPCBody(NPCType type, NPCIdentifier npcID)
		{
			Statics.Check();

			this.type = type;
			body = Statics.GetNewBody();
			bodyAnimator = body.GetComponentInChildren<Animator>();
			bodyRenderer = body.GetComponentInChildren<SkinnedMeshRenderer>();
			body.name = string.Format("NPCID:{0}", npcID.ID);
			INPCTypeSettings baseSettings;

			// If the settings are of neither type, or none are found, the controller stays as in
			// the prefab and speed stays 0.
			if (type.TryGetRawSettings(out baseSettings))
			{
				#region settings selection

				if (baseSettings is NPCTypeNormalSettings)
				{
					bodyAnimator.runtimeAnimatorController = GenericController;
					NPCTypeNormalSettings settings = (NPCTypeNormalSettings)baseSettings;
					speed = settings.movementSpeed;
				}
				else if (baseSettings is NPCTypeMonsterSettings)
				{
					bodyAnimator.runtimeAnimatorController = ZombieController;
					NPCTypeMonsterSettings settings = (NPCTypeMonsterSettings)baseSettings;
					speed = settings.movementSpeed;
				}

				#endregion
			}

			RefreshMaterial();
		}

		#region Public static Resource References

		private static RuntimeAnimatorController _genericController;
		public static RuntimeAnimatorController GenericController
		{
			get
			{
				if (_genericController == null)
				{
					_genericController = Resources.Load<RuntimeAnimatorController>("GenericController");
				}
				return _genericController;
			}
		}

		private static RuntimeAnimatorController _zombieController;
		public static RuntimeAnimatorController ZombieController
		{
			get
			{
				if (_zombieController == null)
				{
					_zombieController = Resources.Load<RuntimeAnimatorController>("ZombieController");
				}
				return _zombieController;
			}
		}

		#endregion

		#region internal

		public void SetPosition(Vector3 pos, Quaternion rot)
		{
			lastUpdate = Welremex.Time.SecondsSinceStartDouble;

			networkGoalPosition = pos;
			// Goals are kept 0.4 above the reported position; FloatingOrigin converts the real
			// position only when it is written to the transform.
			networkGoalPosition.y += 0.4f;
			networkGoalRotation = rot;

			selfPosition = networkGoalPosition;
			selfRotation = networkGoalRotation;
			pos = FloatingOrigin.RealToFake(networkGoalPosition);
			body.transform.SetPositionAndRotation(pos, rot);
		}

		public void SetNetworkUpdate(Vector3 pos, Quaternion rot)
		{
			networkGoalPosition = pos;
			networkGoalPosition.y += 0.4f;

			// 3.2399998 is about 1.8 squared, so a goal more than 1.8 units away snaps through
			// SetPosition, which adds the 0.4 to the raw position again; nearer goals are left for
			// UpdateVisualPosition to walk to.
			if ((selfPosition - networkGoalPosition).sqrMagnitude > 3.2399998f)
			{
				SetPosition(pos, rot);
			}
			else
			{
				lastUpdate = Welremex.Time.SecondsSinceStartDouble;
				networkGoalRotation = rot;
			}
		}

		public void OnDiscard()
		{
			GameObject.Destroy(body);
		}

		public void OnRagdoll()
		{
			// Removing the Animator stops it posing the bones; the steps below then rely on the
			// body's first child and that child's first three children existing.
			UnityEngine.Object.Destroy(bodyAnimator);

			var collider = body.GetComponent<BoxCollider>();
			collider.enabled = false;

			var ragdoll = body.transform.GetChild(0).gameObject;
			ragdoll.SetActive(true);
			ragdoll.transform.GetChild(0).gameObject.SetActive(true);
			ragdoll.transform.GetChild(1).gameObject.SetActive(true);
			ragdoll.transform.GetChild(2).gameObject.SetActive(true);

			var rb = ragdoll.GetComponent<Rigidbody>();
			rb.isKinematic = false;
			BoxCollider coll = ragdoll.GetComponent<BoxCollider>();
			coll.enabled = true;

			if (RagdollTracker.StartTracking(ragdoll.transform))
			{
				ColliderGeneration.StartTracking(ragdoll.transform, 2);
			}

			if(ChildsToMoveOnRagdoll != null)
			{
				for (int i=0; i<ChildsToMoveOnRagdoll.Count; i++)
				{
					ParentToClosest(ChildsToMoveOnRagdoll[i]);
				}
				// Cleared so that these children are reparented at most once.
				ChildsToMoveOnRagdoll = null;
			}
		}
		public void SetType(NPCType type)
		{
			if (type.Type != this.type.Type)
			{
				this.type = type;
				RefreshMaterial();
			}
		}

		public float UpdateVisualPosition(double timeNow, float timeDelta)
		{
			if (selfRotation != networkGoalRotation)
			{
				// Turns at up to 360 degrees per second.
				selfRotation = Quaternion.RotateTowards(selfRotation, networkGoalRotation, 360 * timeDelta);
				body.transform.localRotation = selfRotation;
			}

			if (selfPosition != networkGoalPosition)
			{
				float move = speed * timeDelta;
				Vector3 diff = networkGoalPosition - selfPosition;
				// Each axis is clamped on its own, so a diagonal step can be longer than speed *
				// timeDelta: with move 0.1, a difference of (0.3, 0.05, -0.2) becomes (0.1, 0.05,
				// -0.1).
				diff.x = Welremex.Math.Sign(diff.x) * Welremex.Math.Min(Welremex.Math.Abs(diff.x), move);
				diff.y = Welremex.Math.Sign(diff.y) * Welremex.Math.Min(Welremex.Math.Abs(diff.y), move);
				diff.z = Welremex.Math.Sign(diff.z) * Welremex.Math.Min(Welremex.Math.Abs(diff.z), move);
				selfPosition += diff;

				body.transform.localPosition = FloatingOrigin.RealToFake(selfPosition);

				if (!animationIsWalking)
				{
					animationIsWalking = true;
					// State 1 is walking and 0 is standing; the flag keeps the animator from being
					// set every frame.
					bodyAnimator.SetInteger(Statics.BodyAnimatorAnimationStateID, 1);
				}
			}
			else if (animationIsWalking)
			{
				animationIsWalking = false;
				bodyAnimator.SetInteger(Statics.BodyAnimatorAnimationStateID, 0);
			}
			// Seconds since the last network update, which the caller compares with its timeout.
			return (float)(timeNow - lastUpdate);
		}

		public Transform GetTransform()
		{
			return body.transform;
		}
		#endregion

		#region Helper functions

		public void ParentToClosest(Transform transf)
		{
			transf.SetParent(GetClosestPart(body.transform.GetChild(0), transf.position, out float distance), true);
		}

		/// <summary>
		/// Searches the whole subtree depth first; the strict less-than keeps the earlier transform
		/// on ties, so the root wins over an equally near child.
		/// </summary>
		private Transform GetClosestPart(Transform root, Vector3 worldPosition, out float closestDistance)
		{
			Transform closest = root;
			closestDistance = Vector3.Distance(root.transform.position, worldPosition);

			for (int i = 0; i < root.childCount; i++)
			{
				float tempDistance;
				Transform temp = GetClosestPart(root.GetChild(i), worldPosition, out tempDistance);
				if (tempDistance < closestDistance)
				{
					closest = temp;
					closestDistance = tempDistance;
				}
			}

			return closest;
		}

		private void RefreshMaterial()
		{
			bodyRenderer.sharedMaterial = NPCMaterial.Get(type);
		}

		#endregion
	}
}
