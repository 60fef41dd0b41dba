// Stand-in of Unity's engine API: UnityEngine.Font, which keeps its name and size; no glyphs are rendered.
namespace UnityEngine
{
	public sealed class Font : Object
	{
		public int fontSize { get; private set; }

		public static Font CreateDynamicFontFromOSFont(string fontname, int size)
		{
			Font font = new Font();
			font.name = fontname;
			font.fontSize = size;
			return font;
		}
	}
}
