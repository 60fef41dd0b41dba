// Stand-in of Unity's engine API: UnityEngine.Canvas, the root of a UI; it keeps whether it is enabled, nothing is drawn.
namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
	}
}
