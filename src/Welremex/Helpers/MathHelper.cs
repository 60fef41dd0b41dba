/*
 * Vector helpers; MaxMagnitudeAbs returns the largest absolute component, e.g. (-3, 2, 1) gives 3.
 */
using UnityEngine;

namespace Welremex.Helpers
{
	public static class MathHelper
	{
		public static Vector3 Abs(Vector3 v)
		{
			return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z));
		}

		public static float MaxMagnitudeAbs(Vector3 v)
		{
			v = MathHelper.Abs(v);
			v.x = ((v.y > v.x) ? v.y : v.x);
			v.x = ((v.z > v.x) ? v.z : v.x);
			return v.x;
		}

		/// <summary>
		/// Public and not readonly, so assigning it changes the value for every user.
		/// </summary>
		public static Vector3 minusOneVector = new Vector3(-1f, -1f, -1f);
	}
}
