// Stand-in of Unity's engine API: UnityEngine.Application (platform, frame rate, quitting) and RuntimePlatform.
using System;

namespace UnityEngine
{
	public static class Application
	{
		internal static bool quitRequested;

		// -1: frames run as fast as they can; otherwise PlayerLoopHost paces them.
		public static int targetFrameRate { get; set; } = -1;

		public static RuntimePlatform platform
		{
			get
			{
				if (OperatingSystem.IsWindows())
					return RuntimePlatform.WindowsPlayer;
				if (OperatingSystem.IsMacOS())
					return RuntimePlatform.OSXPlayer;
				return RuntimePlatform.LinuxPlayer;
			}
		}

		// The loop ends after the current frame, once OnApplicationQuit went to every live script.
		public static void Quit()
		{
			quitRequested = true;
		}
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		LinuxPlayer = 13,
		LinuxEditor = 16
	}
}
