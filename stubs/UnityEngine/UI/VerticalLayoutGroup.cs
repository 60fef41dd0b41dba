// Stand-in of Unity's engine API: UnityEngine.UI.VerticalLayoutGroup, which stacks its children's rects (nothing is laid out without a display).
namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class VerticalLayoutGroup : MonoBehaviour
	{
		// The height of the active children stacked: a Text's preferred height, else its rect's height.
		public float preferredHeight
		{
			get
			{
				float height = 0f;
				for (int i = 0; i < transform.childCount; i++)
				{
					GameObject child = transform.GetChild(i).gameObject;
					if (!child.activeSelf)
						continue;
					Text text = child.GetComponent<Text>();
					RectTransform rect = child.transform as RectTransform;
					height += text != null ? text.preferredHeight : (rect != null ? rect.sizeDelta.y : 0f);
				}
				return height;
			}
		}
	}
}
