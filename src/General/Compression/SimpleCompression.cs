using Welremex;

namespace General.Compression
{
	public static class SimpleCompression
	{
		public static void CompressChunkData(ByteBuilder writer, ushort[] input)
		{
			ushort num = input[0];
			ushort num2 = 1;
			for (int num3 = 1; num3 < 4096; num3++)
			{
				if (input[num3] != num)
				{
					writer.Write(num);
					writer.Write(num2);
					num = input[num3];
					num2 = 0;
				}
				num2 += 1;
			}
			writer.Write(num);
			writer.Write(num2);
		}

		public static void DecompressChunkData(ByteReader input, ref ushort[] output)
		{
			if (output == null || output.Length != 4096)
			{
				output = new ushort[4096];
			}
			int num = 0;
			while (num < 4096)
			{
				ushort num2 = input.ReadU16();
				for (ushort num4 = input.ReadU16(); num4 > 0; num4 -= 1)
				{
					output[num++] = num2;
				}
			}
		}
	}
}
