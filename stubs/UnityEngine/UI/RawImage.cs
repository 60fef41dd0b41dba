// Stand-in of Unity's engine API: UnityEngine.UI.RawImage, a UI element that shows a texture (kept, not drawn).
namespace UnityEngine.UI
{
	public class RawImage : Graphic
	{
		public Texture texture { get; set; }
	}
}
