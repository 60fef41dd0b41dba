// Stand-in of Unity's engine API: UnityEngine.UI.Text, a UI label that keeps its text and settings, and the wrap modes.
namespace UnityEngine.UI
{
	public class Text : Graphic
	{
		public string text { get; set; } = "";
		public Font font { get; set; }
		public bool supportRichText { get; set; } = true;
		public VerticalWrapMode verticalOverflow { get; set; }
		public HorizontalWrapMode horizontalOverflow { get; set; }
	}
}

namespace UnityEngine
{
	public enum VerticalWrapMode
	{
		Truncate = 0,
		Overflow = 1
	}

	public enum HorizontalWrapMode
	{
		Wrap = 0,
		Overflow = 1
	}
}
