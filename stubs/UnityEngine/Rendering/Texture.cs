// Stand-in of Unity's engine API: UnityEngine.Texture and Texture2D, which keep their pixel data; there is no GPU to upload to.
using System;

namespace UnityEngine
{
	public class Texture : Object
	{
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	}

	public class Texture2D : Texture
	{
		readonly byte[] data;

		public int width { get; }
		public int height { get; }
		public TextureFormat format { get; }

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
		{
			this.width = width;
			this.height = height;
			format = textureFormat;
			int bytesPerPixel = textureFormat == TextureFormat.Alpha8 ? 1 : (textureFormat == TextureFormat.RGB24 ? 3 : 4);
			int size = width * height * bytesPerPixel;
			// With a mip chain the raw data holds every level, down to 1x1.
			for (int w = width, h = height; mipChain && (w > 1 || h > 1); )
			{
				w = Math.Max(1, w / 2);
				h = Math.Max(1, h / 2);
				size += w * h * bytesPerPixel;
			}
			data = new byte[size];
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
		}

		// Uploads to the GPU in Unity; the data is already kept here, so there is nothing to do.
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
		{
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
}
