/*
 * Float axis-aligned box stored only as Min and Max. Each setter turns its corner, size, center or
 * half-extent input into those two corners, and Center and Size are computed from them on each
 * read.
 */
using UnityEngine;
namespace Welremex
{
	///<summary>
	/// Welremex version of UnityEngine.Bounds. 
	///Easier to handle on Worker threads.
	///</summary>
	public struct BoundsPip
	{
		public Vector3 Min;
		public Vector3 Max;

		public Vector3 Center
		{
			get { return Min + (Max - Min) * 0.5f; }
		}

		public Vector3 Size
		{
			get { return Max - Min; }
		}

		public void SetMinMax(Vector3 min, Vector3 max)
		{
			this.Min = min;
			this.Max = max;
		}

		public void SetMinSize(Vector3 min, Vector3 size)
		{
			this.Min = min;
			this.Max = min + size;
		}

		public void SetCenterSize(Vector3 center, Vector3 size)
		{
			this.Min = center - 0.5f * size;
			this.Max = this.Min + size;
		}

		public void SetCenterExtends(Vector3 center, Vector3 extends)
		{
			this.Min = center - extends;
			this.Max = center + extends;
		}

		/// <summary>
		/// Grows the box by dif on every side, so each axis widens by twice dif; a negative dif
		/// shrinks it.
		/// </summary>
		public void AddExtends(float dif)
		{
			AddExtends(dif * Vector3.one);
		}

		public void AddExtends(Vector3 dif)
		{
			this.Min -= dif;
			this.Max += dif;
		}
		public void Shift(Vector3 dif)
		{
			this.Min += dif;
			this.Max += dif;
		}
	}
}
