/*
 * Keeps box colliders around tracked transforms. At most every 0.05 s, each source that has moved
 * into a new voxel creates or refreshes a one-block collider for every solid voxel in the cube of
 * ±range around it. Colliders not refreshed within RagdollTracker.RagdollTimeoutTime are
 * destroyed, OnShift moves them all when the floating origin shifts, and sources whose transform
 * is gone are dropped.
 */
namespace ColonySurvival.Client.Physics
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
	public static class ColliderGeneration
	{
		static Transform colliderParent;

		/// <summary>
		/// Stamped with currentUpdate on creation, so it is built only from UpdateInternal after
		/// currentUpdate is set; the shared parent object is created on first use.
		/// </summary>
		struct ColliderBlock
		{
			public double lastUpdate;
			public readonly GameObject gameObject;

			public ColliderBlock(Vector3Int location)
			{
				gameObject = new GameObject();
				gameObject.AddComponent<BoxCollider>();
				gameObject.transform.position = FloatingOrigin.RealToFake(location).Vector;

				if (colliderParent == null)
				{
					colliderParent = new GameObject("ColliderParent").transform;
				}

				gameObject.transform.parent = colliderParent;
				gameObject.layer = 11;

				lastUpdate = currentUpdate;
			}
		}

		struct ColliderSource
		{
			public readonly Transform transform;
			public readonly int range;

			/// <summary>
			/// Starts invalid so the first update always builds colliders around a new source.
			/// </summary>
			public Vector3Int lastVoxel;

			public ColliderSource(Transform transf, int r)
			{
				transform = transf;
				range = r;
				lastVoxel = Vector3Int.invalidPos;
			}
		}

		static List<ColliderSource> trackedColliders = new List<ColliderSource>(10);
		static readonly Dictionary<Vector3Int, ColliderBlock> madeBlocks = new Dictionary<Vector3Int, ColliderBlock>(128);

		public static void StartTracking(Transform transform, int range)
		{
			trackedColliders.Add(new ColliderSource(transform, range));
		}

		const double updateInterval = 0.05;
		static double lastUpdate;

		public static void Update()
		{
			if (Data.World == null)
			{
				return;
			}

			double newTime = Time.SecondsSinceStartDouble;

			if (newTime - lastUpdate > updateInterval)
			{
				lastUpdate = newTime;
				UpdateInternal();
			}
		}

		[ModCallback(EModCallbackType.OnOriginShift, "welremex.client.collidergenerationmove")]
		static void OnShift(Vector3Int shift)
		{
			var offset = shift.Vector;

			foreach (var item in madeBlocks.Values)
			{
				item.gameObject.transform.position -= offset;
			}
		}

		static Stack<Vector3Int> blockDeletionBuffer = new Stack<Vector3Int>(16);
		static double currentUpdate;

		static void UpdateInternal()
		{
			currentUpdate = Time.SecondsSinceStartDouble;

			// i advances only when no entry was removed, so the entry shifted into slot i is not
			// skipped.
			for (int i = 0; i < trackedColliders.Count;)
			{
				var source = trackedColliders[i];

				if (source.transform == null)
				{
					trackedColliders.RemoveAt(i);
					continue;
				}

				Vector3Int currentPos = new Vector3Int(FloatingOrigin.FakeToReal(source.transform.position));

				if (source.lastVoxel != currentPos)
				{
					source.lastVoxel = currentPos;
					// ColliderSource is a struct, so the updated copy is written back into the
					// list.
					trackedColliders[i] = source;

					// Range r checks (2r+1)^3 voxels, e.g. 125 for r = 2; this runs only on a
					// voxel change, so colliders around a source that stays in one voxel are not
					// refreshed and are removed once the timeout passes.
					for (int x = -source.range; x <= source.range; x++)
					{
						for (int y = -source.range; y <= source.range; y++)
						{
							for (int z = -source.range; z <= source.range; z++)
							{
								var pos = currentPos.Add(x, y, z);

								if (Data.World.TryIsSolid(pos, out var solid) && solid)
								{
									CreateOrMarkBlock(pos);
								}
							}
						}
					}
				}

				i++;
			}

			// Keys are collected first because the dictionary cannot be modified while it is
			// enumerated.
			foreach (var item in madeBlocks)
			{
				if ((currentUpdate - item.Value.lastUpdate) > RagdollTracker.RagdollTimeoutTime)
				{
					blockDeletionBuffer.Push(item.Key);
				}
			}

			while (blockDeletionBuffer.Count > 0)
			{
				var pos = blockDeletionBuffer.Pop();
				if (madeBlocks.TryGetValue(pos, out var item))
				{
					UnityEngine.Object.Destroy(item.gameObject);
					madeBlocks.Remove(pos);
				}
			}
		}

		static void CreateOrMarkBlock(Vector3Int position)
		{
			// ColliderBlock is a struct, so the updated timestamp takes effect only through the
			// store below.
			if (madeBlocks.TryGetValue(position, out var block))
			{
				block.lastUpdate = currentUpdate;
			}
			else
			{
				block = new ColliderBlock(position);
			}
			madeBlocks[position] = block;
		}
	}
} // Namespace
