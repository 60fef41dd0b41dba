// Stand-in of Unity's engine API: UnityEngine.Application (platform, frame rate, quitting, screenshots) and RuntimePlatform.
using System;
using System.IO;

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

		// Writes a PNG of the screen, superSize times its size; nothing is rendered, so the image is black.
		public static void CaptureScreenshot(string filename, int superSize)
		{
			int scale = Math.Max(1, superSize);
			Texture2D shot = new Texture2D(Screen.width * scale, Screen.height * scale, TextureFormat.RGB24, false);
			File.WriteAllBytes(filename, shot.EncodeToPNG());
			Object.Destroy(shot);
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
