/*
 * Keeps each parsed settings file's JSON root by path so helpers reading the same file share one
 * parse; VariablesTracker clears it before a reload so files are read from disk again.
 */
using System.Collections.Generic;
using Welremex.JSON;

namespace General.Settings
{
	internal static class FileCache
	{
		public static bool TryGet(string file, out JSONNode node)
		{
			return FileCache.CachedSettings.TryGetValue(file, out node);
		}

		public static void Add(string file, JSONNode node)
		{
			FileCache.CachedSettings[file] = node;
		}

		public static void Clear()
		{
			FileCache.CachedSettings.Clear();
		}

		private static readonly Dictionary<string, JSONNode> CachedSettings = new Dictionary<string, JSONNode>();
	}
}
