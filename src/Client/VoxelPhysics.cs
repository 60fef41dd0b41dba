using System;
using BlockTypes.Builtin;
using Shared;
using UnityEngine;
using Vector3Int = Welremex.Vector3Int;

/// <summary>
/// Rays and moving boxes against the blocks of the client world (Data.World), in real
/// coordinates. Voxel v spans v - 0.5 up to v + 0.5 on each axis.
/// </summary>
public static class VoxelPhysics
{
	/// <summary>
	/// Bits of the blocks a cast stops at: 1 solid blocks, 2 water, 4 other non-air blocks (torches,
	/// crops, beds; this version has no door type). (RayCastType)5 is what the player points at to
	/// click and build: every block but water.
	/// </summary>
	public enum RayCastType
	{
		Solid = 1,
		WaterAndSolidAndDoor = 3,
		PlayerInteractionWater = 7
	}

	/// <summary>
	/// Follows the ray voxel by voxel from the voxel after the start one. An unloaded voxel ends the
	/// ray without a hit. With a layer mask, colliders of NPCs ("NPCID:n") nearer than the block hit
	/// are hit instead.
	/// </summary>
	public static bool RayCast(Vector3 start, Vector3 direction, float range, RayCastType type, int layerMask, out VoxelRayCastHit hit)
	{
		hit = default(VoxelRayCastHit);
		Vector3 dir = direction.normalized;
		Vector3Int voxel = new Vector3Int(start);
		Span<float> s = stackalloc float[] { start.x, start.y, start.z };
		Span<float> d = stackalloc float[] { dir.x, dir.y, dir.z };
		Span<int> v = stackalloc int[] { voxel.x, voxel.y, voxel.z };
		Span<float> tNext = stackalloc float[3];
		for (int a = 0; a < 3; a++)
		{
			tNext[a] = d[a] == 0f ? float.PositiveInfinity : (v[a] + Math.Sign(d[a]) * 0.5f - s[a]) / d[a];
		}
		while (true)
		{
			int a = MinIndex(tNext);
			float t = tNext[a];
			if (t > range)
			{
				break;
			}
			v[a] += Math.Sign(d[a]);
			tNext[a] += 1f / Math.Abs(d[a]);
			Vector3Int position = new Vector3Int(v[0], v[1], v[2]);
			ushort blockType;
			if (!Data.World.TryGetTypeAt(position, out blockType))
			{
				break;
			}
			if (Matches(blockType, type))
			{
				hit.rayHitType = RayHitType.Block;
				hit.distanceToHit = t;
				hit.voxelHit = position;
				hit.voxelSideHit = SideEntered(a, d[a]);
				break;
			}
		}
		if (layerMask != 0 && dir != Vector3.zero)
		{
			RaycastHit npcHit;
			float maxDistance = hit.rayHitType == RayHitType.Block ? hit.distanceToHit : range;
			if (Physics.Raycast(FloatingOrigin.RealToFake(start), dir, out npcHit, maxDistance, layerMask) && npcHit.collider.gameObject.name.StartsWith("NPCID:"))
			{
				hit = default(VoxelRayCastHit);
				hit.rayHitType = RayHitType.NPC;
				hit.distanceToHit = npcHit.distance;
				hit.hitNPCID = int.Parse(npcHit.collider.gameObject.name.Remove(0, 6));
			}
		}
		return hit.rayHitType != RayHitType.Missed;
	}

	/// <summary>
	/// Sweeps the box (center, size) along direction for up to distance and stops at the first voxel
	/// its leading faces enter; voxels it already overlaps or only touches are ignored, and an
	/// unloaded voxel stops it like a block. distanceToHit is the free distance, voxelSideHit the
	/// face of the voxel that is met (moving down meets yPlus).
	/// </summary>
	public static bool RayCastVoxel(Vector3 center, Vector3 size, Vector3 direction, float distance, RayCastType type, out VoxelRayCastHit hit)
	{
		hit = default(VoxelRayCastHit);
		Vector3 dir = direction.normalized;
		Vector3 minV = center - size * 0.5f;
		Vector3 maxV = center + size * 0.5f;
		Span<float> min = stackalloc float[] { minV.x, minV.y, minV.z };
		Span<float> max = stackalloc float[] { maxV.x, maxV.y, maxV.z };
		Span<float> d = stackalloc float[] { dir.x, dir.y, dir.z };
		Span<int> next = stackalloc int[3];
		Span<float> tNext = stackalloc float[3];
		for (int a = 0; a < 3; a++)
		{
			if (d[a] > 0f)
			{
				next[a] = Mathf.CeilToInt(max[a] - 0.5f) + 1;
				tNext[a] = (next[a] - 0.5f - max[a]) / d[a];
			}
			else if (d[a] < 0f)
			{
				next[a] = Mathf.FloorToInt(min[a] + 0.5f) - 1;
				tNext[a] = (next[a] + 0.5f - min[a]) / d[a];
			}
			else
			{
				tNext[a] = float.PositiveInfinity;
			}
		}
		Span<int> from = stackalloc int[3];
		Span<int> to = stackalloc int[3];
		while (true)
		{
			int a = MinIndex(tNext);
			float t = tNext[a];
			if (t > distance)
			{
				return false;
			}
			// The slab of voxels the leading face enters, across the box's extent at that moment.
			for (int b = 0; b < 3; b++)
			{
				from[b] = Mathf.FloorToInt(min[b] + d[b] * t + 0.5f);
				to[b] = Mathf.CeilToInt(max[b] + d[b] * t - 0.5f);
			}
			from[a] = to[a] = next[a];
			for (int x = from[0]; x <= to[0]; x++)
			{
				for (int y = from[1]; y <= to[1]; y++)
				{
					for (int z = from[2]; z <= to[2]; z++)
					{
						Vector3Int position = new Vector3Int(x, y, z);
						ushort blockType;
						if (!Data.World.TryGetTypeAt(position, out blockType) || Matches(blockType, type))
						{
							hit.rayHitType = RayHitType.Block;
							hit.distanceToHit = t;
							hit.voxelHit = position;
							hit.voxelSideHit = SideEntered(a, d[a]);
							return true;
						}
					}
				}
			}
			next[a] += Math.Sign(d[a]);
			tNext[a] += 1f / Math.Abs(d[a]);
		}
	}

	static bool Matches(ushort blockType, RayCastType type)
	{
		if (blockType == 0)
		{
			return false;
		}
		int kind = blockType == BuiltinBlocks.Water ? 2 : (ItemTypes.Solids[blockType] ? 1 : 4);
		return ((int)type & kind) != 0;
	}

	static int MinIndex(ReadOnlySpan<float> t)
	{
		return t[0] <= t[1] ? (t[0] <= t[2] ? 0 : 2) : (t[1] <= t[2] ? 1 : 2);
	}

	/// <summary>
	/// The face through which a move along axis a (0 x, 1 y, 2 z) enters a voxel: moving up enters
	/// through the bottom (yMin).
	/// </summary>
	static VoxelSide SideEntered(int a, float d)
	{
		switch (a)
		{
		case 0:
			return d > 0f ? VoxelSide.xMin : VoxelSide.xPlus;
		case 1:
			return d > 0f ? VoxelSide.yMin : VoxelSide.yPlus;
		default:
			return d > 0f ? VoxelSide.zMin : VoxelSide.zPlus;
		}
	}
}
