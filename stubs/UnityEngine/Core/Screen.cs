// Stand-in of Unity's engine API: UnityEngine.Screen; no display is attached, so its size is a plain settable value.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
	}
}
