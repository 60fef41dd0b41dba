using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The changelog page of the info menu: names the version the game was updated to.
/// </summary>
public class ChangelogMenuManager : MonoBehaviour
{
	public static string QueuedLog;

	[SerializeField]
	private Text versionText = null;

	private void Start()
	{
		if (QueuedLog != null)
		{
			this.versionText.text = QueuedLog;
			QueuedLog = null;
		}
	}
}
