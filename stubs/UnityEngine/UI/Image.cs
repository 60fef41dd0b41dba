// Stand-in of Unity's engine API: UnityEngine.UI.Image, a UI element that shows a sprite in its colour (kept, not drawn).
namespace UnityEngine.UI
{
	public class Image : Graphic
	{
		float fill = 1f;

		// The shown part of a filled image, 0..1.
		public float fillAmount
		{
			get { return fill; }
			set { fill = Mathf.Clamp01(value); }
		}
	}
}
