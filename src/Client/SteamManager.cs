using General;
using General.Networking;
using Steamworks;
using Welremex;

/// <summary>
/// The client's use of Steam. The first use starts the Steam API; IsSteam tells whether it runs.
/// Update runs the Steam callbacks every frame (server query answers arrive there even without
/// Steam) and stores the stats set since the last frame. SendName tells the server the player's
/// Steam name.
/// </summary>
public static class SteamManager
{
	public static readonly bool IsSteam;

	static bool statsToStore;

	static SteamManager()
	{
		IsSteam = SteamAPI.Init();
		if (!IsSteam)
		{
			Log.WriteWarning("Could not initialize Steam; is Steam running?");
			return;
		}
		Application.OnQuit(AppQuitPriority.Late, SteamAPI.Shutdown, "Shutting down Steam");
		SteamUserStats.RequestCurrentStats();
		Log.Write("Initialized Steam");
	}

	public static void Update()
	{
		SteamAPI.RunCallbacks();
		if (statsToStore)
		{
			statsToStore = false;
			SteamUserStats.StoreStats();
		}
	}

	/// <summary>
	/// Sends SetName with the player's Steam persona name.
	/// </summary>
	public static void SendName()
	{
		using (ByteBuilder builder = ByteBuilder.Get())
		{
			builder.Write((ushort)ServerMessageType.SetName);
			builder.Write(SteamFriends.GetPersonaName());
			ClientWrapper.Send(builder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
		}
	}

	public static class StatsManager
	{
		/// <summary>
		/// Sets a Steam stat of the player; it is stored to Steam on the next Update.
		/// </summary>
		public static void SetStat(string name, int value)
		{
			if (IsSteam && SteamUserStats.SetStat(name, value))
			{
				statsToStore = true;
			}
		}
	}
}
