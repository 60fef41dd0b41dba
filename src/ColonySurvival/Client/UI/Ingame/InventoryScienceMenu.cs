using UnityEngine;

namespace ColonySurvival.Client.UI.Ingame
{
	/// <summary>
	/// The science tab: the research topics with the player's progress, one entry each; a click
	/// selects the topic.
	/// </summary>
	public class InventoryScienceMenu : MonoBehaviour
	{
		private int shownVersion = -1;

		void Update()
		{
			global::Client.Science.ScienceManager science = GameManager.Instance.ScienceManager;
			if (science == null || science.Version == shownVersion)
			{
				return;
			}
			shownVersion = science.Version;
			ListEntry.Clear(transform);
			foreach (global::Client.Science.Researchable researchable in science.Researchables.Values)
			{
				string key = researchable.Key;
				string active = (researchable == science.ActiveResearchable) ? " (active)" : "";
				ListEntry.Add(transform, key, string.Format("{0}: {1}/{2}{3}", key, researchable.Progress, researchable.IterationCount, active), () => science.Select(key));
			}
		}
	}
}
