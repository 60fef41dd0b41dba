/*
 * Two small utilities: a dictionary lookup that falls back for a missing key, and a forced full
 * garbage collection.
 */
using System;
using System.Collections.Generic;

namespace Welremex.Helpers
{
	public static class Helper
	{
		public static string GetOrFallback(Dictionary<string, string> dictionary, string key, string fallback)
		{
			string value;
			if (dictionary.TryGetValue(key, out value))
			{
				return value;
			}
			return fallback;
		}

		public static void ForceGarbageCollect()
		{
			GC.Collect();
			// Waiting for finalizers and then collecting again also frees objects that became
			// unreachable only once their finalizers ran.
			GC.WaitForPendingFinalizers();
			GC.Collect();
		}
	}
}
