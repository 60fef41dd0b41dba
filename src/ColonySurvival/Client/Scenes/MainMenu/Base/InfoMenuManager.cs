using UnityEngine;

/// <summary>
/// The info menu: shows one of its pages; a page queued before it loads (2, the changelog after an
/// update) is shown when it starts.
/// </summary>
public class InfoMenuManager : MonoBehaviour
{
	public static int QueuedOpen;

	[SerializeField]
	private GameObject[] pages = null;

	private void Start()
	{
		this.OnButtonPage(QueuedOpen);
		QueuedOpen = 0;
	}

	public void OnButtonPage(int index)
	{
		for (int i = 0; i < this.pages.Length; i++)
		{
			this.pages[i].SetActive(i == index);
		}
	}
}
