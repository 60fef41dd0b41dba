namespace Welremex
{
	/// <summary>
	/// Thread-safe random numbers.
	/// </summary>
	public static class Random
	{
		/// <summary>
		/// A number from min up to but not including max.
		/// </summary>
		public static int Next(int min, int max)
		{
			return System.Random.Shared.Next(min, max);
		}

		/// <summary>
		/// A number from 0 up to but not including 1.
		/// </summary>
		public static double NextDouble()
		{
			return System.Random.Shared.NextDouble();
		}
	}
}
