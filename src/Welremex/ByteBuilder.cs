using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Welremex.JSON;

namespace Welremex
{
	/// <summary>
	/// Pooled little-endian writer; ByteReader reads the same layout. Get one with Get() and dispose it to
	/// return it to the pool. A string is an int32 byte count followed by its UTF-8 bytes.
	/// </summary>
	public class ByteBuilder : IDisposable
	{
		static readonly Stack<ByteBuilder> pool = new Stack<ByteBuilder>();

		byte[] buffer = new byte[256];
		int count;

		ByteBuilder()
		{
		}

		public static ByteBuilder Get()
		{
			lock (pool)
			{
				if (pool.Count > 0)
				{
					return pool.Pop();
				}
			}
			return new ByteBuilder();
		}

		public void Dispose()
		{
			count = 0;
			lock (pool)
			{
				pool.Push(this);
			}
		}

		public void Reset()
		{
			count = 0;
		}

		public byte[] ToArray()
		{
			byte[] result = new byte[count];
			Buffer.BlockCopy(buffer, 0, result, 0, count);
			return result;
		}

		Span<byte> Reserve(int size)
		{
			if (count + size > buffer.Length)
			{
				Array.Resize(ref buffer, System.Math.Max(buffer.Length * 2, count + size));
			}
			Span<byte> span = new Span<byte>(buffer, count, size);
			count += size;
			return span;
		}

		public void Write(byte value)
		{
			Reserve(1)[0] = value;
		}

		public void Write(bool value)
		{
			Reserve(1)[0] = value ? (byte)1 : (byte)0;
		}

		public void Write(ushort value)
		{
			BinaryPrimitives.WriteUInt16LittleEndian(Reserve(2), value);
		}

		public void Write(int value)
		{
			BinaryPrimitives.WriteInt32LittleEndian(Reserve(4), value);
		}

		public void Write(uint value)
		{
			BinaryPrimitives.WriteUInt32LittleEndian(Reserve(4), value);
		}

		public void Write(ulong value)
		{
			BinaryPrimitives.WriteUInt64LittleEndian(Reserve(8), value);
		}

		public void Write(float value)
		{
			BinaryPrimitives.WriteSingleLittleEndian(Reserve(4), value);
		}

		public void Write(double value)
		{
			BinaryPrimitives.WriteDoubleLittleEndian(Reserve(8), value);
		}

		public void Write(string value)
		{
			int length = Encoding.UTF8.GetByteCount(value);
			Write(length);
			Encoding.UTF8.GetBytes(value, Reserve(length));
		}

		/// <summary>
		/// A bool telling whether a string follows, then the string if it is not null.
		/// </summary>
		public void WriteOptionalString(string value)
		{
			Write(value != null);
			if (value != null)
			{
				Write(value);
			}
		}

		/// <summary>
		/// The node's JSON text, written as a string.
		/// </summary>
		public void Write(JSONNode node)
		{
			Write(node.ToString());
		}

		public void Write(Vector3 value)
		{
			Write(value.x);
			Write(value.y);
			Write(value.z);
		}

		public void Write(Vector3Int value)
		{
			Write(value.x);
			Write(value.y);
			Write(value.z);
		}

		public void Write(Color32 value)
		{
			Write(value.r);
			Write(value.g);
			Write(value.b);
			Write(value.a);
		}

		/// <summary>
		/// Raw bytes, with no length in front.
		/// </summary>
		public void Write(byte[] data, int offset, int length)
		{
			new ReadOnlySpan<byte>(data, offset, length).CopyTo(Reserve(length));
		}
	}
}
