// Stand-in of Unity's engine API: UnityEngine.UI.VerticalLayoutGroup, which stacks its children's rects (nothing is laid out without a display).
namespace UnityEngine.UI
{
	public class VerticalLayoutGroup : MonoBehaviour
	{
	}
}
