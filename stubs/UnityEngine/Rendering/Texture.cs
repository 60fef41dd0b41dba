// Stand-in of Unity's engine API: UnityEngine.Texture, Texture2D, Texture2DArray and RenderTexture, which keep their pixel data; there is no GPU to upload to or render into.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Texture : Object
	{
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
		public int anisoLevel { get; set; } = 1;
		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }

		internal static int BytesPerPixel(TextureFormat format)
		{
			switch (format)
			{
			case TextureFormat.Alpha8:
				return 1;
			case TextureFormat.RGB24:
				return 3;
			default:
				return 4;
			}
		}

		// The raw size of the texture, with every mip level down to 1x1 when it has a chain.
		internal static int RawSize(int width, int height, TextureFormat format, bool mipChain)
		{
			int bytesPerPixel = BytesPerPixel(format);
			int size = width * height * bytesPerPixel;
			for (int w = width, h = height; mipChain && (w > 1 || h > 1); )
			{
				w = Math.Max(1, w / 2);
				h = Math.Max(1, h / 2);
				size += w * h * bytesPerPixel;
			}
			return size;
		}
	}

	public class Texture2D : Texture
	{
		byte[] data;
		byte[] encoded;
		readonly bool mipChain;

		public TextureFormat format { get; private set; }

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false)
		{
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
		{
			this.mipChain = mipChain;
			format = textureFormat;
			Resize(width, height);
		}

		void Resize(int w, int h)
		{
			width = w;
			height = h;
			data = new byte[RawSize(w, h, format, mipChain)];
		}

		internal byte[] RawData
		{
			get { return data; }
		}

		public byte[] GetRawTextureData()
		{
			return (byte[])data.Clone();
		}

		public void LoadRawTextureData(byte[] data)
		{
			if (data.Length < this.data.Length)
				throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
			Array.Copy(data, this.data, this.data.Length);
			encoded = null;
		}

		// Takes the size from a PNG or JPEG file; the file is kept, its pixels are not decoded. False for other data.
		public bool LoadImage(byte[] data, bool markNonReadable)
		{
			if (!ImageSize(data, out int w, out int h))
				return false;
			// Unity loads PNG files as ARGB32 and JPEG files as RGB24.
			format = data[0] == 0x89 ? TextureFormat.ARGB32 : TextureFormat.RGB24;
			Resize(w, h);
			encoded = (byte[])data.Clone();
			return true;
		}

		public bool LoadImage(byte[] data)
		{
			return LoadImage(data, false);
		}

		// The image file that LoadImage was given, if any.
		internal byte[] EncodedImage
		{
			get { return encoded; }
		}

		static bool ImageSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d == null)
				return false;
			if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
			{
				w = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19];
				h = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
				return w > 0 && h > 0;
			}
			if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
			{
				// Walks the JPEG segments to the frame header (SOF0..SOF15 but DHT, JPG and DAC).
				int i = 2;
				while (i + 9 < d.Length && d[i] == 0xFF)
				{
					int marker = d[i + 1];
					int length = d[i + 2] << 8 | d[i + 3];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						h = d[i + 5] << 8 | d[i + 6];
						w = d[i + 7] << 8 | d[i + 8];
						return w > 0 && h > 0;
					}
					i += 2 + length;
				}
			}
			return false;
		}

		// Copies from RenderTexture.active; nothing renders into it here, so the pixels read are black.
		public void ReadPixels(Rect source, int destX, int destY)
		{
			int bpp = BytesPerPixel(format);
			for (int y = destY; y < Math.Min(height, destY + (int)source.height); y++)
			{
				for (int x = destX; x < Math.Min(width, destX + (int)source.width); x++)
				{
					int at = (y * width + x) * bpp;
					for (int b = 0; b < bpp; b++)
						data[at + b] = 0;
					if (bpp == 4)
						data[at + (format == TextureFormat.ARGB32 ? 0 : 3)] = 255;
					else if (bpp == 1)
						data[at] = 255;
				}
			}
			encoded = null;
		}

		// Compresses to DXT on the GPU in Unity; the data kept here stays as it is.
		public void Compress(bool highQuality)
		{
		}

		// Uploads to the GPU in Unity; the data is already kept here, so there is nothing to do.
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
		{
		}

		// Top row first, as an image file stores it; Unity's rows start at the bottom.
		internal byte[] RowsRGBA(out bool alpha)
		{
			alpha = format != TextureFormat.RGB24;
			int bpp = BytesPerPixel(format);
			int outBpp = alpha ? 4 : 3;
			byte[] rows = new byte[width * height * outBpp];
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					int src = ((height - 1 - y) * width + x) * bpp;
					int dst = (y * width + x) * outBpp;
					switch (format)
					{
					case TextureFormat.Alpha8:
						rows[dst] = rows[dst + 1] = rows[dst + 2] = 255;
						rows[dst + 3] = data[src];
						break;
					case TextureFormat.ARGB32:
						rows[dst] = data[src + 1];
						rows[dst + 1] = data[src + 2];
						rows[dst + 2] = data[src + 3];
						rows[dst + 3] = data[src];
						break;
					default:
						Array.Copy(data, src, rows, dst, outBpp);
						break;
					}
				}
			}
			return rows;
		}

		public byte[] EncodeToPNG()
		{
			return ImageEncoding.EncodePNG(this);
		}

		public byte[] EncodeToJPG(int quality)
		{
			return ImageEncoding.EncodeJPG(this, quality);
		}
	}

	public sealed class Texture2DArray : Texture
	{
		readonly byte[][] slices;

		public int depth { get; private set; }
		public TextureFormat format { get; private set; }

		public Texture2DArray(int width, int height, int depth, TextureFormat textureFormat, bool mipChain) : this(width, height, depth, textureFormat, mipChain, false)
		{
		}

		public Texture2DArray(int width, int height, int depth, TextureFormat textureFormat, bool mipChain, bool linear)
		{
			this.width = width;
			this.height = height;
			this.depth = depth;
			format = textureFormat;
			slices = new byte[depth][];
			for (int i = 0; i < depth; i++)
				slices[i] = new byte[RawSize(width, height, textureFormat, mipChain)];
		}

		internal byte[] Slice(int element)
		{
			return slices[element];
		}

		// Sets the top mip level of one element (rows from the bottom, as Unity keeps them).
		public void SetPixels32(Color32[] colors, int arrayElement)
		{
			byte[] slice = slices[arrayElement];
			int bpp = BytesPerPixel(format);
			for (int i = 0; i < width * height && i < colors.Length; i++)
			{
				Color32 c = colors[i];
				int at = i * bpp;
				switch (format)
				{
				case TextureFormat.Alpha8:
					slice[at] = c.a;
					break;
				case TextureFormat.RGB24:
					slice[at] = c.r;
					slice[at + 1] = c.g;
					slice[at + 2] = c.b;
					break;
				case TextureFormat.ARGB32:
					slice[at] = c.a;
					slice[at + 1] = c.r;
					slice[at + 2] = c.g;
					slice[at + 3] = c.b;
					break;
				default:
					slice[at] = c.r;
					slice[at + 1] = c.g;
					slice[at + 2] = c.b;
					slice[at + 3] = c.a;
					break;
				}
			}
		}

		// Uploads to the GPU in Unity; the data is already kept here.
		public void Apply(bool updateMipmaps)
		{
		}
	}

	public sealed class RenderTexture : Texture
	{
		static readonly List<RenderTexture> pool = new List<RenderTexture>();

		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
			this.depth = depth;
		}

		public int depth { get; private set; }

		// The render target that ReadPixels reads from.
		public static RenderTexture active { get; set; }

		// A pooled texture of that size, made when none is free.
		public static RenderTexture GetTemporary(int width, int height)
		{
			foreach (RenderTexture t in pool)
			{
				if (t != null && t.width == width && t.height == height)
				{
					pool.Remove(t);
					return t;
				}
			}
			return new RenderTexture(width, height, 0);
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (temp != null)
				pool.Add(temp);
		}
	}

	public enum TextureFormat
	{
		Alpha8 = 1,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5
	}

	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1,
		Trilinear = 2
	}

	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1
	}
}
