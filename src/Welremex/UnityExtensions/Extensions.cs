/*
 * Unity transform helpers that walk a hierarchy depth first. SetLayerRecursive sets the children
 * before their parent. FindRecursive returns the first transform whose name matches under
 * string.Compare, the starting one included, and stops at that match; it returns null when none
 * matches.
 */
using UnityEngine;

namespace Welremex.UnityExtensions
{
	public static class Extensions
	{
		public static void SetLayerRecursive(this GameObject gameObject, int layer)
		{
			Transform transform = gameObject.transform;
			if (transform.childCount > 0)
			{
				for (int i = 0; i < transform.childCount; i++)
				{
					transform.GetChild(i).gameObject.SetLayerRecursive(layer);
				}
			}
			gameObject.layer = layer;
		}

		public static Transform FindRecursive(this Transform transform, string name)
		{
			Transform result = null;
			Extensions.FindRecursiveCase(transform, name, ref result);
			return result;
		}

		private static bool FindRecursiveCase(Transform transform, string name, ref Transform result)
		{
			if (string.Compare(transform.name, name) == 0)
			{
				result = transform;
				return true;
			}
			if (transform.childCount > 0)
			{
				for (int i = 0; i < transform.childCount; i++)
				{
					if (Extensions.FindRecursiveCase(transform.GetChild(i), name, ref result))
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}
