using Scenes.ConnectionScreen;
using UnityEngine;
using UnityEngine.UI;

namespace ColonySurvival.Client.Scenes.MainMenu.Multiplayer
{
	/// <summary>
	/// The multiplayer menu: a server running on this computer, or a server's "ip:port" over Steam.
	/// </summary>
	public class ManagementObject : MonoBehaviour
	{
		[SerializeField]
		private InputField address = null;

		public void OnButtonLocalHost()
		{
			GameManager.StartNetworking(EConnectionType.LocalHost);
		}

		public void OnButtonConnect()
		{
			GameManager.SetQueuedServer(this.address.text);
			GameManager.StartNetworking(EConnectionType.Steam);
		}
	}
}
