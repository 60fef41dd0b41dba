// Stand-in of Unity's engine API: UnityEngine.UI.Text, a UI label that keeps its text and settings, and the wrap modes.
namespace UnityEngine.UI
{
	public class Text : Graphic
	{
		public string text { get; set; } = "";
		public Font font { get; set; }
		public int fontSize { get; set; } = 14;
		public bool supportRichText { get; set; } = true;
		public VerticalWrapMode verticalOverflow { get; set; }
		public HorizontalWrapMode horizontalOverflow { get; set; }

		// Without glyph metrics a line is fontSize high; lines are those the text's line breaks make.
		public float preferredHeight
		{
			get { return text.Split('\n').Length * fontSize; }
		}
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
