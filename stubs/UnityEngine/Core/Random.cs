// Stand-in of Unity's engine API: UnityEngine.Random's ranges.
namespace UnityEngine
{
	public static class Random
	{
		static readonly System.Random random = new System.Random();

		// min and max included.
		public static float Range(float minInclusive, float maxInclusive)
		{
			lock (random)
				return minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);
		}

		// max excluded; min when max is not above it.
		public static int Range(int minInclusive, int maxExclusive)
		{
			if (maxExclusive <= minInclusive)
				return minInclusive;
			lock (random)
				return random.Next(minInclusive, maxExclusive);
		}
	}
}
