using System;
using UnityEngine;
using Welremex.JSON;

namespace Welremex
{
	/// <summary>
	/// A voxel position. Voxel v is centred on v and spans v - 0.5 up to v + 0.5; a chunk is 16 voxels
	/// per axis and a region is regionSize voxels per axis, both aligned to multiples of their size.
	/// The comparison operators hold only when they hold for all three parts.
	/// </summary>
	public struct Vector3Int : IEquatable<Vector3Int>
	{
		public int x;
		public int y;
		public int z;

		public static readonly Vector3Int zero = new Vector3Int(0, 0, 0);
		public static readonly Vector3Int invalidPos = new Vector3Int(int.MinValue, int.MinValue, int.MinValue);
		/// <summary>
		/// Size of a region in voxels: 16 chunks per axis.
		/// </summary>
		public static readonly Vector3Int regionSize = new Vector3Int(256, 256, 256);

		public Vector3Int(int x, int y, int z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		/// <summary>
		/// The voxel holding the point: each part is rounded to the nearest integer, halves upward.
		/// </summary>
		public Vector3Int(Vector3 position)
		{
			x = Math.RoundToInt(position.x);
			y = Math.RoundToInt(position.y);
			z = Math.RoundToInt(position.z);
		}

		public Vector3 Vector
		{
			get { return new Vector3(x, y, z); }
		}

		public bool IsValid
		{
			get { return this != invalidPos; }
		}

		public int MaxPartAbs
		{
			get { return Math.Max(Math.Max(Abs(x), Abs(y)), Abs(z)); }
		}

		public int SumAbs
		{
			get { return Abs(x) + Abs(y) + Abs(z); }
		}

		public int SqrMagnitude
		{
			get { return x * x + y * y + z * z; }
		}

		public long SqrMagnitudeLong
		{
			get { return (long)x * x + (long)y * y + (long)z * z; }
		}

		static int Abs(int value)
		{
			return value < 0 ? -value : value;
		}

		public Vector3Int Add(int x, int y, int z)
		{
			return new Vector3Int(this.x + x, this.y + y, this.z + z);
		}

		/// <summary>
		/// Position of the chunk holding this voxel (each part floored to a multiple of 16).
		/// </summary>
		public Vector3Int ToChunk()
		{
			return new Vector3Int(x & ~15, y & ~15, z & ~15);
		}

		/// <summary>
		/// Position of this voxel inside its chunk, 0..15 per part.
		/// </summary>
		public Vector3Byte ToChunkLocal()
		{
			return new Vector3Byte(x & 15, y & 15, z & 15);
		}

		/// <summary>
		/// Position of the region holding this voxel (each part floored to a multiple of regionSize).
		/// </summary>
		public Vector3Int ToRegion()
		{
			return new Vector3Int(FloorTo(x, regionSize.x), FloorTo(y, regionSize.y), FloorTo(z, regionSize.z));
		}

		static int FloorTo(int value, int size)
		{
			int remainder = value % size;
			return remainder < 0 ? value - remainder - size : value - remainder;
		}

		public static Vector3Int Min(Vector3Int a, Vector3Int b)
		{
			return new Vector3Int(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
		}

		public static Vector3Int Max(Vector3Int a, Vector3Int b)
		{
			return new Vector3Int(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
		}

		public static Vector3Int operator +(Vector3Int a, Vector3Int b)
		{
			return new Vector3Int(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3Int operator -(Vector3Int a, Vector3Int b)
		{
			return new Vector3Int(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static bool operator ==(Vector3Int a, Vector3Int b)
		{
			return a.x == b.x && a.y == b.y && a.z == b.z;
		}

		public static bool operator !=(Vector3Int a, Vector3Int b)
		{
			return a.x != b.x || a.y != b.y || a.z != b.z;
		}

		public static bool operator <(Vector3Int a, Vector3Int b)
		{
			return a.x < b.x && a.y < b.y && a.z < b.z;
		}

		public static bool operator <=(Vector3Int a, Vector3Int b)
		{
			return a.x <= b.x && a.y <= b.y && a.z <= b.z;
		}

		public static bool operator >(Vector3Int a, Vector3Int b)
		{
			return a.x > b.x && a.y > b.y && a.z > b.z;
		}

		public static bool operator >=(Vector3Int a, Vector3Int b)
		{
			return a.x >= b.x && a.y >= b.y && a.z >= b.z;
		}

		/// <summary>
		/// Reads an object node {x, y, z}.
		/// </summary>
		public static explicit operator Vector3Int(JSONNode node)
		{
			return new Vector3Int(node.GetAs<int>("x"), node.GetAs<int>("y"), node.GetAs<int>("z"));
		}

		/// <summary>
		/// A new object node {x, y, z}.
		/// </summary>
		public static explicit operator JSONNode(Vector3Int position)
		{
			return new JSONNode(NodeType.Object).SetAs("x", position.x).SetAs("y", position.y).SetAs("z", position.z);
		}

		public bool Equals(Vector3Int other)
		{
			return this == other;
		}

		public override bool Equals(object obj)
		{
			return obj is Vector3Int && this == (Vector3Int)obj;
		}

		public override int GetHashCode()
		{
			return (x * 73856093) ^ (y * 19349663) ^ (z * 83492791);
		}

		public override string ToString()
		{
			return string.Format("({0}, {1}, {2})", x, y, z);
		}
	}
}
