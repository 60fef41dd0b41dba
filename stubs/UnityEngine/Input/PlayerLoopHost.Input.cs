// Stand-in of Unity's engine API: the host's part (not Unity's API) through which a driver or a test sets the input state that UnityEngine.Input reports.
namespace UnityEngine
{
	public static partial class PlayerLoopHost
	{
		// Holds or releases a key or mouse button (KeyCode.Mouse0...); GetKeyDown reports a press in the next frame.
		public static void SetKey(KeyCode key, bool down)
		{
			Input.SetKey(key, down);
		}

		// The value Input.GetAxisRaw gives for the axis ("Mouse X", "Mouse Y", ...) until set again.
		public static void SetAxis(string axisName, float value)
		{
			Input.axes[axisName] = value;
		}

		public static void SetMousePosition(Vector3 position)
		{
			Input.mousePosition = position;
		}

		// Text typed before the next frame, which Input.inputString gives during that frame ('\b' is backspace, '\n' return).
		public static void TypeText(string text)
		{
			Input.Type(text);
		}
	}
}
