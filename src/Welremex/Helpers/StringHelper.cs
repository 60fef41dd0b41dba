namespace Welremex.Helpers
{
	public static class StringHelper
	{
		public static string ReadableByteString(long bytes)
		{
			int num = 0;
			long num2 = bytes;
			double num3 = 1.0;
			while (bytes >= 1024L && num + 1 < StringHelper.ByteSuffixes.Length)
			{
				num++;
				bytes /= 1024L;
				num3 *= 1024.0;
			}
			return string.Format("{0:0.##} {1}", (double)num2 / num3, StringHelper.ByteSuffixes[num]);
		}

		private static readonly string[] ByteSuffixes = new string[]
		{
			"B",
			"KiB",
			"MiB",
			"GiB",
			"TiB",
			"PiB",
			"EiB",
			"ZiB",
			"YiB"
		};
	}
}
