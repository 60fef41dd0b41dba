/*
 * Run-length encodes a block of exactly 4096 ushort values as (value, run length) pairs and
 * expands such pairs back into a 4096-entry array, reusing the caller's array when it already has
 * that size.
 */
using Welremex;

namespace General.Compression
{
	public static class SimpleCompression
	{
		public static void CompressChunkData(ByteBuilder writer, ushort[] input)
		{
			ushort value = input[0];
			ushort runLength = 1;
			// Example: two 5s followed by 4094 sevens yields the pairs (5, 2) and (7, 4094).
			for (int i = 1; i < 4096; i++)
			{
				if (input[i] != value)
				{
					writer.Write(value);
					writer.Write(runLength);
					value = input[i];
					runLength = 0;
				}
				runLength += 1;
			}
			writer.Write(value);
			writer.Write(runLength);
		}

		public static void DecompressChunkData(ByteReader input, ref ushort[] output)
		{
			if (output == null || output.Length != 4096)
			{
				output = new ushort[4096];
			}
			int index = 0;
			while (index < 4096)
			{
				ushort value = input.ReadU16();
				for (ushort runLength = input.ReadU16(); runLength > 0; runLength -= 1)
				{
					output[index++] = value;
				}
			}
		}
	}
}
