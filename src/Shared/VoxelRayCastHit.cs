/*
 * Describes what a voxel ray cast struck. VoxelBuild is the neighbouring cell across the struck
 * face, e.g. voxelHit (3, 4, 5) on side yPlus gives (3, 5, 5), and any other side value returns
 * voxelHit itself.
 */
using Welremex;

namespace Shared
{
	public struct VoxelRayCastHit
	{
		public Vector3Int VoxelBuild
		{
			get
			{
				switch (this.voxelSideHit)
				{
				case VoxelSide.xMin:
					return this.voxelHit.Add(-1, 0, 0);
				case VoxelSide.xPlus:
					return this.voxelHit.Add(1, 0, 0);
				case VoxelSide.yPlus:
					return this.voxelHit.Add(0, 1, 0);
				case VoxelSide.yMin:
					return this.voxelHit.Add(0, -1, 0);
				case VoxelSide.zPlus:
					return this.voxelHit.Add(0, 0, 1);
				case VoxelSide.zMin:
					return this.voxelHit.Add(0, 0, -1);
				default:
					return this.voxelHit;
				}
			}
		}

		public RayHitType rayHitType;

		public float distanceToHit;

		public Vector3Int voxelHit;

		public VoxelSide voxelSideHit;

		public int hitNPCID;
	}
}
