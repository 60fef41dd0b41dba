using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Welremex.JSON;

namespace Welremex
{
	/// <summary>
	/// Pooled reader of what ByteBuilder writes. Get one with Get(data) and dispose it to return it to the
	/// pool. Reading past the end throws EndOfStreamException.
	/// </summary>
	public class ByteReader : IDisposable
	{
		static readonly Stack<ByteReader> pool = new Stack<ByteReader>();

		byte[] data;
		int position;

		ByteReader()
		{
		}

		public static ByteReader Get(byte[] data)
		{
			ByteReader reader = null;
			lock (pool)
			{
				if (pool.Count > 0)
				{
					reader = pool.Pop();
				}
			}
			if (reader == null)
			{
				reader = new ByteReader();
			}
			reader.data = data;
			reader.position = 0;
			return reader;
		}

		public void Dispose()
		{
			data = null;
			position = 0;
			lock (pool)
			{
				pool.Push(this);
			}
		}

		/// <summary>
		/// Length of the whole buffer, including what was already read.
		/// </summary>
		public int Length
		{
			get { return data.Length; }
		}

		public bool AtEnd
		{
			get { return position >= data.Length; }
		}

		ReadOnlySpan<byte> Take(int size)
		{
			if (size < 0 || size > data.Length - position)
			{
				throw new EndOfStreamException(string.Format("Reading {0} bytes at {1} of {2}", size, position, data.Length));
			}
			ReadOnlySpan<byte> span = new ReadOnlySpan<byte>(data, position, size);
			position += size;
			return span;
		}

		public byte ReadU8()
		{
			return Take(1)[0];
		}

		public bool ReadBool()
		{
			return Take(1)[0] != 0;
		}

		public ushort ReadU16()
		{
			return BinaryPrimitives.ReadUInt16LittleEndian(Take(2));
		}

		public int ReadS32()
		{
			return BinaryPrimitives.ReadInt32LittleEndian(Take(4));
		}

		public uint ReadU32()
		{
			return BinaryPrimitives.ReadUInt32LittleEndian(Take(4));
		}

		public ulong ReadU64()
		{
			return BinaryPrimitives.ReadUInt64LittleEndian(Take(8));
		}

		public float ReadF32()
		{
			return BinaryPrimitives.ReadSingleLittleEndian(Take(4));
		}

		public double ReadF64()
		{
			return BinaryPrimitives.ReadDoubleLittleEndian(Take(8));
		}

		public string ReadString()
		{
			int length = ReadS32();
			return Encoding.UTF8.GetString(Take(length));
		}

		public string ReadOptionalString()
		{
			return ReadBool() ? ReadString() : null;
		}

		/// <summary>
		/// Reads a string and gives a reader over its text, without building the string.
		/// </summary>
		public StreamReader ReadStringAsReader()
		{
			int length = ReadS32();
			Take(length);
			return new StreamReader(new MemoryStream(data, position - length, length, false), Encoding.UTF8);
		}

		public JSONNode ReadJSON()
		{
			using (StreamReader reader = ReadStringAsReader())
			{
				return Welremex.JSON.JSON.DeserializeFromReader(reader);
			}
		}

		public Vector3 ReadVector3Single()
		{
			float x = ReadF32();
			float y = ReadF32();
			float z = ReadF32();
			return new Vector3(x, y, z);
		}

		public Vector3Int ReadVector3Int()
		{
			int x = ReadS32();
			int y = ReadS32();
			int z = ReadS32();
			return new Vector3Int(x, y, z);
		}

		public Color32 ReadColor32()
		{
			byte r = ReadU8();
			byte g = ReadU8();
			byte b = ReadU8();
			byte a = ReadU8();
			return new Color32(r, g, b, a);
		}

		/// <summary>
		/// Copies the next count bytes into dest at offset.
		/// </summary>
		public void ReadBytes(byte[] dest, int offset, int count)
		{
			Take(count).CopyTo(new Span<byte>(dest, offset, count));
		}
	}
}
