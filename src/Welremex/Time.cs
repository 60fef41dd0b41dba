using System;
using System.Diagnostics;

namespace Welremex
{
	/// <summary>
	/// Clock of the program, counted from the first use of this class.
	/// </summary>
	public static class Time
	{
		static readonly Stopwatch stopwatch = Stopwatch.StartNew();

		public static long MillisecondsSinceStart
		{
			get { return stopwatch.ElapsedMilliseconds; }
		}

		public static double SecondsSinceStartDouble
		{
			get { return stopwatch.Elapsed.TotalSeconds; }
		}

		/// <summary>
		/// Local date and time usable in a file name, e.g. 2024-05-01_13-45-09.
		/// </summary>
		public static string FullTimeStamp()
		{
			return DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
		}
	}
}
