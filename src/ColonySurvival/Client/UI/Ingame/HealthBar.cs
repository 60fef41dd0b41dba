using UnityEngine;
using UnityEngine.UI;

namespace ColonySurvival.Client.UI.Ingame
{
	/// <summary>
	/// The player's health as the server last set it (PlayerBody.SetHealthInstance).
	/// </summary>
	public class HealthBar : MonoBehaviour
	{
		public static float Health = 100f;
		public static float HealthMax = 100f;

		[SerializeField]
		private Image fill;
		[SerializeField]
		private Text healthText;

		void Update()
		{
			fill.fillAmount = Health / HealthMax;
			healthText.text = string.Format("{0:0}/{1:0}", Health, HealthMax);
		}
	}
}
