using UnityEngine;

namespace Welremex
{
	public static class Math
	{
		public static int Min(int a, int b)
		{
			return a < b ? a : b;
		}

		public static long Min(long a, long b)
		{
			return a < b ? a : b;
		}

		public static float Min(float a, float b)
		{
			return a < b ? a : b;
		}

		public static int Max(int a, int b)
		{
			return a > b ? a : b;
		}

		public static long Max(long a, long b)
		{
			return a > b ? a : b;
		}

		public static float Max(float a, float b)
		{
			return a > b ? a : b;
		}

		public static long Abs(long value)
		{
			return value < 0 ? -value : value;
		}

		public static float Abs(float value)
		{
			return value < 0f ? -value : value;
		}

		/// <summary>
		/// 1 for positive, -1 for negative, 0 for zero.
		/// </summary>
		public static float Sign(float value)
		{
			return value > 0f ? 1f : (value < 0f ? -1f : 0f);
		}

		/// <summary>
		/// Nearest integer, halves rounded upward (2.5 gives 3, -2.5 gives -2).
		/// </summary>
		public static int RoundToInt(float value)
		{
			return (int)System.Math.Floor(value + 0.5f);
		}

		/// <summary>
		/// The Lerp overloads clamp t to 0..1.
		/// </summary>
		public static float Lerp(float a, float b, float t)
		{
			return Mathf.Lerp(a, b, t);
		}

		public static long Lerp(long a, long b, float t)
		{
			return a + (long)((b - a) * (double)Mathf.Clamp01(t));
		}

		public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
		{
			return Vector3.Lerp(a, b, t);
		}

		public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
		{
			return Quaternion.Lerp(a, b, t);
		}

		/// <summary>
		/// Where value lies between a and b, clamped to 0..1 (0 when a equals b).
		/// </summary>
		public static double InverseLerp(double a, double b, double value)
		{
			if (a == b)
			{
				return 0.0;
			}
			double t = (value - a) / (b - a);
			return t < 0.0 ? 0.0 : (t > 1.0 ? 1.0 : t);
		}

		/// <summary>
		/// Fills planes (6 entries) with the camera's view frustum planes.
		/// </summary>
		public static void CalculateFrustumPlanes(Plane[] planes, Camera camera)
		{
			GeometryUtility.CalculateFrustumPlanes(camera, planes);
		}
	}
}
