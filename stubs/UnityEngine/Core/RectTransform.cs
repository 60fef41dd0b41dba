// Stand-in of Unity's engine API: UnityEngine.RectTransform, the transform of a UI element (a rectangle).
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		internal RectTransform()
		{
		}

		// A new RectTransform's anchors meet at its centre, so its rect is its sizeDelta around the pivot (0.5, 0.5).
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

		// With the anchors together, the size along an axis is that axis of sizeDelta.
		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			Vector2 s = sizeDelta;
			if (axis == Axis.Horizontal)
				s.x = size;
			else
				s.y = size;
			sizeDelta = s;
		}

		public enum Axis
		{
			Horizontal = 0,
			Vertical = 1
		}

		public Rect rect
		{
			get { return new Rect(-0.5f * sizeDelta.x, -0.5f * sizeDelta.y, sizeDelta.x, sizeDelta.y); }
		}
	}
}
