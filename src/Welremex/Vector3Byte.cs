using System;

namespace Welremex
{
	/// <summary>
	/// A position inside a chunk. Parts are signed so that a step just outside the chunk (-1 or 16)
	/// can be held too.
	/// </summary>
	public struct Vector3Byte : IEquatable<Vector3Byte>
	{
		public sbyte x;
		public sbyte y;
		public sbyte z;

		public Vector3Byte(int x, int y, int z)
		{
			this.x = (sbyte)x;
			this.y = (sbyte)y;
			this.z = (sbyte)z;
		}

		/// <summary>
		/// Index of the block in a 16x16x16 chunk array (x major, z minor); parts must be 0..15.
		/// </summary>
		public int Index
		{
			get { return x * 256 + y * 16 + z; }
		}

		/// <summary>
		/// World position of this chunk-local position in the chunk at chunkPosition.
		/// </summary>
		public Vector3Int ToWorld(Vector3Int chunkPosition)
		{
			return new Vector3Int(chunkPosition.x + x, chunkPosition.y + y, chunkPosition.z + z);
		}

		public static Vector3Byte operator +(Vector3Byte a, Vector3Byte b)
		{
			return new Vector3Byte(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static bool operator ==(Vector3Byte a, Vector3Byte b)
		{
			return a.x == b.x && a.y == b.y && a.z == b.z;
		}

		public static bool operator !=(Vector3Byte a, Vector3Byte b)
		{
			return a.x != b.x || a.y != b.y || a.z != b.z;
		}

		public bool Equals(Vector3Byte other)
		{
			return this == other;
		}

		public override bool Equals(object obj)
		{
			return obj is Vector3Byte && this == (Vector3Byte)obj;
		}

		public override int GetHashCode()
		{
			return (x << 16) ^ (y << 8) ^ z;
		}

		public override string ToString()
		{
			return string.Format("({0}, {1}, {2})", x, y, z);
		}
	}
}
