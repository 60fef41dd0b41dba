using System.IO;

namespace Welremex.Helpers
{
	public static class IOHelper
	{
		/// <summary>
		/// Creates the directory that holds the file at path (for a path ending in a slash, that
		/// directory itself).
		/// </summary>
		public static void CreateDirectoryFromFile(string path)
		{
			string directory = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(directory))
			{
				Directory.CreateDirectory(directory);
			}
		}
	}
}
