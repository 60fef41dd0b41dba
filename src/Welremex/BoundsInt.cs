/*
 * Integer axis-aligned box stored as min and max corners, with helpers to move it, test points and
 * other boxes against it, and combine boxes. Each operation returns a new value or fills an out
 * parameter, and Intersection builds on Intersects.
 */
using UnityEngine;

namespace Welremex
{
	public struct BoundsInt
	{
		public Vector3Int min;
		public Vector3Int max;

		public BoundsInt(Vector3Int min, Vector3Int max)
		{
			this.min = min;
			this.max = max;
		}

		public Vector3Int Size
		{
			get
			{
				return max - min;
			}
		}

		public Bounds ToUnityBounds
		{
			get
			{
				Bounds outputBounds = new Bounds();
				outputBounds.SetMinMax(min.Vector, max.Vector);
				return outputBounds;
			}
		}

		/// <summary>
		/// Returns a new box that is translated by the movement
		/// </summary>
		public BoundsInt Shift(Vector3Int movement)
		{
			return new BoundsInt(min + movement, max + movement);
		}

		/// <summary>
		/// Checks if a vector is inside the box
		/// </summary>
		public bool Contains(Vector3Int v)
		{
			return v >= min && v <= max;
		}

		public BoundsInt Translate(Vector3Int offset)
		{
			return new BoundsInt(min + offset, max + offset);
		}

		/// <summary>
		/// Every comparison is inclusive, so boxes that only touch count as intersecting; for
		/// example, x ranges 0..2 and 2..5 pass on that axis.
		/// </summary>
		public static bool Intersects(BoundsInt boxA, BoundsInt boxB)
		{
			return boxA.max.x >= boxB.min.x &&
				   boxA.max.y >= boxB.min.y &&
				   boxA.max.z >= boxB.min.z &&
				   boxA.min.x <= boxB.max.x &&
				   boxA.min.y <= boxB.max.y &&
				   boxA.min.z <= boxB.max.z;
		}

		/// <summary>
		/// On success, the overlap takes Vector3Int.Max of the two mins and Vector3Int.Min of the
		/// two maxes. On failure, boxResult stays a default box.
		/// </summary>
		public static bool Intersection(BoundsInt boxA, BoundsInt boxB, out BoundsInt boxResult)
		{
			boxResult = new BoundsInt();
			if (Intersects(boxA, boxB))
			{
				boxResult.max = Vector3Int.Min(boxA.max, boxB.max);
				boxResult.min = Vector3Int.Max(boxA.min, boxB.min);
				return true;
			}
			return false;
		}

		public static BoundsInt Union(BoundsInt boxA, BoundsInt boxB)
		{
			return new BoundsInt(
				Vector3Int.Min(boxA.min, boxB.min),
				Vector3Int.Max(boxA.max, boxB.max));
		}

		public override string ToString()
		{
			return string.Format("[Box {0} to {1}", min, max);
		}
	}
}
