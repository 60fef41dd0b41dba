// Stand-in of Unity's engine API: the PNG and JPEG encoders behind Texture2D.EncodeToPNG/EncodeToJPG.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	/// <summary>
	/// Turns a Texture2D's pixels, read top row first through RowsRGBA, into PNG or JPEG file bytes
	/// held in memory. EncodePNG writes every row unfiltered into one zlib stream and wraps it in
	/// IHDR, IDAT and IEND chunks, each closed by a CRC-32 from the table built at load. EncodeJPG
	/// clamps quality to 1..100 and scales both quantization tables by it. For example, 75 gives
	/// scale 50, so the entry 16 becomes (16*50+50)/100 = 8. It then writes each 8x8 block's three
	/// YCbCr channels as a DC difference and run-length AC codes through BitWriter, which puts a
	/// zero after each 0xFF byte. Blocks past the image's right or bottom edge repeat its last
	/// column or row.
	/// </summary>
	internal static class ImageEncoding
	{
		static readonly uint[] crcTable = MakeCrcTable();

		static uint[] MakeCrcTable()
		{
			uint[] table = new uint[256];
			for (uint n = 0; n < 256; n++)
			{
				uint c = n;
				for (int k = 0; k < 8; k++)
					c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				table[n] = c;
			}
			return table;
		}

		// 8-bit RGB or RGBA, no filtering, zlib-compressed.
		internal static byte[] EncodePNG(Texture2D texture)
		{
			byte[] rows = texture.RowsRGBA(out bool alpha);
			int bpp = alpha ? 4 : 3;
			int w = texture.width;
			int h = texture.height;
			MemoryStream raw = new MemoryStream();
			using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
			{
				for (int y = 0; y < h; y++)
				{
					z.WriteByte(0);
					z.Write(rows, y * w * bpp, w * bpp);
				}
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }, 0, 8);
			byte[] header = new byte[13];
			WriteBigEndian(header, 0, w);
			WriteBigEndian(header, 4, h);
			header[8] = 8;
			header[9] = (byte)(alpha ? 6 : 2);
			Chunk(png, "IHDR", header);
			Chunk(png, "IDAT", raw.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void Chunk(Stream s, string type, byte[] body)
		{
			byte[] head = new byte[8];
			WriteBigEndian(head, 0, body.Length);
			for (int i = 0; i < 4; i++)
				head[4 + i] = (byte)type[i];
			uint crc = 0xFFFFFFFFu;
			for (int i = 4; i < 8; i++)
				crc = crcTable[(crc ^ head[i]) & 0xFF] ^ (crc >> 8);
			foreach (byte b in body)
				crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
			byte[] tail = new byte[4];
			WriteBigEndian(tail, 0, (int)(crc ^ 0xFFFFFFFFu));
			s.Write(head, 0, 8);
			s.Write(body, 0, body.Length);
			s.Write(tail, 0, 4);
		}

		static void WriteBigEndian(byte[] b, int at, int v)
		{
			b[at] = (byte)(v >> 24);
			b[at + 1] = (byte)(v >> 16);
			b[at + 2] = (byte)(v >> 8);
			b[at + 3] = (byte)v;
		}

		static readonly int[] zigzag =
		{
			0, 1, 8, 16, 9, 2, 3, 10, 17, 24, 32, 25, 18, 11, 4, 5,
			12, 19, 26, 33, 40, 48, 41, 34, 27, 20, 13, 6, 7, 14, 21, 28,
			35, 42, 49, 56, 57, 50, 43, 36, 29, 22, 15, 23, 30, 37, 44, 51,
			58, 59, 52, 45, 38, 31, 39, 46, 53, 60, 61, 54, 47, 55, 62, 63
		};

		static readonly int[] lumaQuant =
		{
			16, 11, 10, 16, 24, 40, 51, 61, 12, 12, 14, 19, 26, 58, 60, 55,
			14, 13, 16, 24, 40, 57, 69, 56, 14, 17, 22, 29, 51, 87, 80, 62,
			18, 22, 37, 56, 68, 109, 103, 77, 24, 35, 55, 64, 81, 104, 113, 92,
			49, 64, 78, 87, 103, 121, 120, 101, 72, 92, 95, 98, 112, 100, 103, 99
		};

		static readonly int[] chromaQuant =
		{
			17, 18, 24, 47, 99, 99, 99, 99, 18, 21, 26, 66, 99, 99, 99, 99,
			24, 26, 56, 99, 99, 99, 99, 99, 47, 66, 99, 99, 99, 99, 99, 99,
			99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99,
			99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99
		};

		// Baseline JPEG, YCbCr without subsampling; the Huffman tables give every DC size a 4-bit code and every AC symbol an 8-bit code.
		internal static byte[] EncodeJPG(Texture2D texture, int quality)
		{
			byte[] rows = texture.RowsRGBA(out bool alpha);
			int bpp = alpha ? 4 : 3;
			int w = texture.width;
			int h = texture.height;
			quality = Math.Max(1, Math.Min(100, quality));
			int scale = quality < 50 ? 5000 / quality : 200 - quality * 2;
			int[][] quant = { Scaled(lumaQuant, scale), Scaled(chromaQuant, scale) };
			byte[] acSymbols = new byte[162];
			acSymbols[0] = 0x00;
			acSymbols[1] = 0xF0;
			for (int r = 0, i = 2; r < 16; r++)
			{
				for (int s = 1; s <= 10; s++)
					acSymbols[i++] = (byte)(r << 4 | s);
			}
			int[] acCode = new int[256];
			for (int i = 0; i < acSymbols.Length; i++)
				acCode[acSymbols[i]] = i;

			MemoryStream o = new MemoryStream();
			o.Write(new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 16, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0 }, 0, 20);
			for (int t = 0; t < 2; t++)
			{
				o.Write(new byte[] { 0xFF, 0xDB, 0, 67, (byte)t }, 0, 5);
				for (int i = 0; i < 64; i++)
					o.WriteByte((byte)quant[t][zigzag[i]]);
			}
			o.Write(new byte[] { 0xFF, 0xC0, 0, 17, 8, (byte)(h >> 8), (byte)h, (byte)(w >> 8), (byte)w, 3, 1, 0x11, 0, 2, 0x11, 1, 3, 0x11, 1 }, 0, 19);
			o.Write(new byte[] { 0xFF, 0xC4, 0, (byte)(2 + 17 + 12 + 17 + 162) }, 0, 4);
			o.WriteByte(0x00);
			for (int i = 1; i <= 16; i++)
				o.WriteByte((byte)(i == 4 ? 12 : 0));
			for (int i = 0; i < 12; i++)
				o.WriteByte((byte)i);
			o.WriteByte(0x10);
			for (int i = 1; i <= 16; i++)
				o.WriteByte((byte)(i == 8 ? 162 : 0));
			o.Write(acSymbols, 0, acSymbols.Length);
			o.Write(new byte[] { 0xFF, 0xDA, 0, 12, 3, 1, 0x00, 2, 0x00, 3, 0x00, 0, 63, 0 }, 0, 14);

			BitWriter bits = new BitWriter(o);
			int[] previousDC = new int[3];
			float[] block = new float[64];
			int[] coefficients = new int[64];
			for (int by = 0; by < h; by += 8)
			{
				for (int bx = 0; bx < w; bx += 8)
				{
					for (int c = 0; c < 3; c++)
					{
						for (int y = 0; y < 8; y++)
						{
							for (int x = 0; x < 8; x++)
							{
								int at = (Math.Min(by + y, h - 1) * w + Math.Min(bx + x, w - 1)) * bpp;
								float r = rows[at];
								float g = rows[at + 1];
								float b = rows[at + 2];
								float v = c == 0 ? 0.299f * r + 0.587f * g + 0.114f * b
									: c == 1 ? -0.168736f * r - 0.331264f * g + 0.5f * b + 128f
									: 0.5f * r - 0.418688f * g - 0.081312f * b + 128f;
								block[y * 8 + x] = v - 128f;
							}
						}
						ForwardDCT(block, quant[c == 0 ? 0 : 1], coefficients);
						int diff = coefficients[0] - previousDC[c];
						previousDC[c] = coefficients[0];
						int size = BitSize(diff);
						bits.Write(size, 4);
						bits.WriteValue(diff, size);
						int run = 0;
						for (int k = 1; k < 64; k++)
						{
							int v = coefficients[zigzag[k]];
							if (v == 0)
							{
								run++;
								continue;
							}
							while (run > 15)
							{
								bits.Write(acCode[0xF0], 8);
								run -= 16;
							}
							int s = BitSize(v);
							bits.Write(acCode[run << 4 | s], 8);
							bits.WriteValue(v, s);
							run = 0;
						}
						if (run > 0)
							bits.Write(acCode[0x00], 8);
					}
				}
			}
			bits.Flush();
			o.WriteByte(0xFF);
			o.WriteByte(0xD9);
			return o.ToArray();
		}

		static int[] Scaled(int[] table, int scale)
		{
			int[] q = new int[64];
			for (int i = 0; i < 64; i++)
				q[i] = Math.Max(1, Math.Min(255, (table[i] * scale + 50) / 100));
			return q;
		}

		// The 8x8 DCT-II of the block, divided by the quantization table and rounded (natural order).
		static void ForwardDCT(float[] block, int[] quant, int[] result)
		{
			for (int v = 0; v < 8; v++)
			{
				for (int u = 0; u < 8; u++)
				{
					double sum = 0;
					for (int y = 0; y < 8; y++)
					{
						for (int x = 0; x < 8; x++)
							sum += block[y * 8 + x] * Math.Cos((2 * x + 1) * u * Math.PI / 16) * Math.Cos((2 * y + 1) * v * Math.PI / 16);
					}
					double cu = u == 0 ? Math.Sqrt(0.5) : 1;
					double cv = v == 0 ? Math.Sqrt(0.5) : 1;
					result[v * 8 + u] = (int)Math.Round(0.25 * cu * cv * sum / quant[v * 8 + u]);
				}
			}
		}

		static int BitSize(int v)
		{
			v = Math.Abs(v);
			int n = 0;
			while (v > 0)
			{
				n++;
				v >>= 1;
			}
			return n;
		}

		sealed class BitWriter
		{
			readonly Stream stream;
			int buffer;
			int count;

			internal BitWriter(Stream stream)
			{
				this.stream = stream;
			}

			internal void Write(int code, int length)
			{
				for (int i = length - 1; i >= 0; i--)
				{
					buffer = buffer << 1 | (code >> i & 1);
					if (++count == 8)
						Emit();
				}
			}

			// A negative value is written as its ones' complement in size bits.
			internal void WriteValue(int v, int size)
			{
				if (size > 0)
					Write(v < 0 ? v + (1 << size) - 1 : v, size);
			}

			void Emit()
			{
				stream.WriteByte((byte)buffer);
				if (buffer == 0xFF)
					stream.WriteByte(0);
				buffer = 0;
				count = 0;
			}

			// Pads the last byte with 1 bits.
			internal void Flush()
			{
				while (count != 0)
					Write(1, 1);
			}
		}
	}
}
