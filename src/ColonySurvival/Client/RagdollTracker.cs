/*
 * Caps live ragdolls at 25 and expires them. When the list is full, StartTracking keeps the
 * ragdolls whose start positions are nearest the player, destroying either the farthest tracked
 * one or the new one. Update destroys ragdolls older than RagdollTimeoutTime, and OnShift moves
 * them with the floating origin. Destroying always removes the transform's parent GameObject, and
 * entries whose transform is gone are dropped.
 */
namespace ColonySurvival.Client
{
	using System;
	using System.Collections.Generic;
	using Welremex;
	using Shared;
	using UnityEngine;
	using static ModLoader;
	using Time = Welremex.Time;
	using Vector3Int = Welremex.Vector3Int;

	[ModManager]
	public static class RagdollTracker
	{
		/// <summary>
		/// Refreshed on each StartTracking call and read by the sorter.
		/// </summary>
		static Vector3Int playerLocation;
		static List<RagdollItem> trackedTransforms = new List<RagdollItem>();
		static readonly int maxRagdolls = 25;
		static RagdollSorter ragdollSorter = new RagdollSorter();

		/// <summary>
		/// ColliderGeneration uses this same value as its collider timeout.
		/// </summary>
		public static double RagdollTimeoutTime = 15;

		class RagdollSorter : IComparer<RagdollItem>
		{
			public int Compare(RagdollItem x, RagdollItem y)
			{
				var xDistance = (x.startPosition - playerLocation).SqrMagnitude;
				var yDistance = (y.startPosition - playerLocation).SqrMagnitude;
				// Sorts by squared distance, nearest first; e.g. 3 blocks away against 5 gives 9 -
				// 25 = -16, so the first sorts earlier.
				return xDistance - yDistance;
			}
		}

		struct RagdollItem
		{
			public Transform transform;
			public double creationTime;

			public Vector3Int startPosition;


			public RagdollItem(Transform transform, double creationTime)
			{
				startPosition = new Vector3Int(FloatingOrigin.FakeToReal(transform.position));
				this.transform = transform;
				this.creationTime = creationTime;
			}
		}

		public static bool StartTracking(Transform transform)
		{
			playerLocation = new Vector3Int(PlayerBody.PositionReal);

			var newItem = new RagdollItem(transform, Time.SecondsSinceStartDouble);

			if (trackedTransforms.Count < maxRagdolls)
			{
				trackedTransforms.Add(newItem);
				return true;
			}
			else
			{
				// After sorting, the last entry is the one farthest from the player.
				trackedTransforms.Sort(ragdollSorter);

				var last = trackedTransforms[trackedTransforms.Count - 1];

				// The old ragdoll is replaced only when strictly farther than the new one; on a
				// tie the new ragdoll is destroyed and false is returned.
				if (ragdollSorter.Compare(last, newItem) > 0)
				{
					UnityEngine.Object.Destroy(last.transform.parent.gameObject);
					trackedTransforms[trackedTransforms.Count - 1] = newItem;
					return true;
				}
				else
				{
					UnityEngine.Object.Destroy(newItem.transform.parent.gameObject);
					return false;
				}
			}
		}

		public static void Update()
		{
			double currentTime = Time.SecondsSinceStartDouble;

			for (var i = 0; i < trackedTransforms.Count;)
			{
				var item = trackedTransforms[i];

				if (item.transform == null)
				{
					trackedTransforms.RemoveAt(i);
					continue;
				}

				if ((currentTime - item.creationTime) > RagdollTimeoutTime)
				{
					UnityEngine.Object.Destroy(item.transform.parent.gameObject);
					trackedTransforms.RemoveAt(i);
				}
				else
				{
					i++;
				}
			}
		}

		[ModCallback(EModCallbackType.OnOriginShift, "welremex.client.ragdollmove")]
		static void OnShift(Vector3Int shift)
		{
			var offset = shift.Vector;

			for (var i = 0; i < trackedTransforms.Count;)
			{
				var item = trackedTransforms[i];

				if (item.transform == null)
				{
					trackedTransforms.RemoveAt(i);
					continue;
				}

				item.transform.position -= offset;

				i++;
			}
		}
	}
} // Namespace
