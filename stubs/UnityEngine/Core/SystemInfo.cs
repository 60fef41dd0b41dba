// Stand-in of Unity's engine API: UnityEngine.SystemInfo and Display; there is no graphics device and no display attached.
namespace UnityEngine
{
	// The answers of Unity's null graphics device (as with -nographics): nothing is supported.
	public static class SystemInfo
	{
		public static string graphicsDeviceVersion
		{
			get { return "NULL 1.0 [1.0]"; }
		}

		public static bool supports2DArrayTextures
		{
			get { return false; }
		}

		public static bool supports3DTextures
		{
			get { return false; }
		}

		public static bool supportsComputeShaders
		{
			get { return false; }
		}

		public static bool supportsInstancing
		{
			get { return false; }
		}
	}

	// The one display: its native size is the screen's size.
	public sealed class Display
	{
		public static Display main { get; } = new Display();

		public int systemWidth
		{
			get { return Screen.width; }
		}

		public int systemHeight
		{
			get { return Screen.height; }
		}
	}
}
