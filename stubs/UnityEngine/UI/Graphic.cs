// Stand-in of Unity's engine API: UnityEngine.UI.Graphic, the base of UI elements that would draw (here they only keep their data).
namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class Graphic : MonoBehaviour
	{
		public Color color { get; set; } = Color.white;
		public bool raycastTarget { get; set; } = true;

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}
	}
}
