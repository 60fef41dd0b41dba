using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ColonySurvival.Client.UI.Ingame
{
	/// <summary>
	/// One entry of a list the menus build from what the server sent (a recipe, a research topic):
	/// its text, and a click runs its action.
	/// </summary>
	public class ListEntry : MonoBehaviour, IPointerClickHandler
	{
		private System.Action onClick;

		public static void Clear(Transform parent)
		{
			for (int i = parent.childCount - 1; i >= 0; i--)
			{
				Destroy(parent.GetChild(i).gameObject);
			}
		}

		public static GameObject Add(Transform parent, string name, string text, System.Action onClick)
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent);
			go.AddComponent<Text>().text = text;
			go.AddComponent<ListEntry>().onClick = onClick;
			return go;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (onClick != null)
			{
				onClick();
			}
		}
	}
}
