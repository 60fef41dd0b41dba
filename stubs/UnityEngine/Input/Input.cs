// Stand-in of Unity's engine API: UnityEngine.Input, Cursor and CursorLockMode. No device is attached: the state is what a caller set through PlayerLoopHost (nothing pressed by default).
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static readonly HashSet<KeyCode> pressedSinceFrame = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> pressedThisFrame = new HashSet<KeyCode>();
		static string typedSinceFrame = "";

		public static Vector3 mousePosition { get; internal set; }

		// The characters typed before this frame began (since the previous one).
		public static string inputString { get; private set; } = "";

		public static bool GetKey(KeyCode key)
		{
			return held.Contains(key);
		}

		// True in the frame after the key went down.
		public static bool GetKeyDown(KeyCode key)
		{
			return pressedThisFrame.Contains(key);
		}

		// The value set for the axis (0 when unset).
		public static float GetAxisRaw(string axisName)
		{
			return axes.TryGetValue(axisName, out float v) ? v : 0f;
		}

		internal static void SetKey(KeyCode key, bool down)
		{
			if (down && held.Add(key))
				pressedSinceFrame.Add(key);
			else if (!down)
				held.Remove(key);
		}

		internal static void Type(string text)
		{
			typedSinceFrame += text;
		}

		// Presses and typing since the last frame start belong to the frame that starts now.
		internal static void BeginFrame()
		{
			pressedThisFrame.Clear();
			pressedThisFrame.UnionWith(pressedSinceFrame);
			pressedSinceFrame.Clear();
			inputString = typedSinceFrame;
			typedSinceFrame = "";
		}
	}

	public static class Cursor
	{
		public static CursorLockMode lockState { get; set; }
		public static bool visible { get; set; } = true;
	}

	public enum CursorLockMode
	{
		None = 0,
		Locked = 1,
		Confined = 2
	}
}
