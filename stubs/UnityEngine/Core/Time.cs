// Stand-in of Unity's engine API: UnityEngine.Time, the clock of the player loop.
using System;
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		const float maximumDeltaTime = 0.3333333f;
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static double lastFrameAt;

		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static int frameCount { get; private set; }

		public static float fixedDeltaTime { get; } = 0.02f;

		// Time.timeScale is never changed here, so unscaled and scaled time agree.
		public static float unscaledDeltaTime
		{
			get { return deltaTime; }
		}

		// Every frame of the loop is rendered (there is just nothing to draw).
		public static int renderedFrameCount
		{
			get { return frameCount; }
		}

		public static float realtimeSinceStartup
		{
			get { return (float)clock.Elapsed.TotalSeconds; }
		}

		internal static double Realtime
		{
			get { return clock.Elapsed.TotalSeconds; }
		}

		// The first frame's delta is the fixed step (0.02); later ones are the time between frame starts, capped.
		internal static void BeginFrame()
		{
			double now = Realtime;
			deltaTime = frameCount == 0 ? fixedDeltaTime : Math.Min((float)(now - lastFrameAt), maximumDeltaTime);
			if (frameCount > 0)
				time += deltaTime;
			lastFrameAt = now;
			frameCount++;
		}
	}
}
