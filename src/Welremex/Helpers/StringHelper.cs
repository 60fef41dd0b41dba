/*
 * Formats a byte count with a binary unit and up to two decimals, e.g. 1536 divides once to give
 * "1.5 KiB"; values below 1024, including negatives, stay in B.
 */
namespace Welremex.Helpers
{
	public static class StringHelper
	{
		public static string ReadableByteString(long bytes)
		{
			int suffixIndex = 0;
			long totalBytes = bytes;
			double unitSize = 1.0;
			while (bytes >= 1024L && suffixIndex + 1 < StringHelper.ByteSuffixes.Length)
			{
				suffixIndex++;
				bytes /= 1024L;
				unitSize *= 1024.0;
			}
			return string.Format("{0:0.##} {1}", totalBytes / unitSize, StringHelper.ByteSuffixes[suffixIndex]);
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
