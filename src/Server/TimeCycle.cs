using System;
using General.Networking;
using Welremex;

/// <summary>
/// The world's clock. TotalTime counts game hours since variables.StartDate; the world's settings
/// keep the date reached (WorldSettings.Time). Ticked by its OnUpdate callback.
/// </summary>
[ModLoader.ModManager]
public static class TimeCycle
{
	public class Variables
	{
		public DateTime StartDate = new DateTime(2000, 6, 1, 8, 0, 0);
		/// <summary>
		/// A day of 24 game hours lasts 24 real minutes.
		/// </summary>
		public double HoursPerSecond = 1.0 / 60.0;
		/// <summary>
		/// The client's sun rise and set hours.
		/// </summary>
		public double SunRise = 4.0;
		public double SunSet = 23.0;
	}

	public static Variables variables = new Variables();

	public static double TotalTime;

	static double lastUpdateSeconds;
	static double lastSendSeconds;
	static bool wasDay;

	public static DateTime Now
	{
		get { return variables.StartDate.AddHours(TotalTime); }
	}

	public static bool IsDay
	{
		get
		{
			double hour = Now.TimeOfDay.TotalHours;
			return hour >= variables.SunRise && hour < variables.SunSet;
		}
	}

	[ModLoader.ModCallback(ModLoader.EModCallbackType.AfterWorldLoad, "welremex.server.timecycle.load")]
	static void Load()
	{
		TotalTime = (ServerManager.WorldSettings.Time - variables.StartDate).TotalHours;
		lastUpdateSeconds = Time.SecondsSinceStartDouble;
		wasDay = IsDay;
	}

	[ModLoader.ModCallback(ModLoader.EModCallbackType.OnUpdate, "welremex.server.timecycle.update")]
	static void Update()
	{
		if (!World.Initialized)
		{
			return;
		}
		double now = Time.SecondsSinceStartDouble;
		TotalTime += (now - lastUpdateSeconds) * variables.HoursPerSecond;
		lastUpdateSeconds = now;
		ServerManager.WorldSettings.Time = Now;

		// Clients blend their sky towards each new time over one second.
		if (now - lastSendSeconds >= 1.0)
		{
			lastSendSeconds = now;
			Players.SendToAll(GetTimePacket(), NetworkMessageReliability.Unreliable);
			if (wasDay != IsDay)
			{
				wasDay = IsDay;
				for (int i = 0; i < Players.CountConnected; i++)
				{
					Server.TerrainGeneration.TerrainGenerator.UsedGenerator.StartSendingBiomeData(Players.GetConnectedByIndex(i));
				}
			}
		}
	}

	[ModLoader.ModCallback(ModLoader.EModCallbackType.OnPlayerConnectedLate, "welremex.server.timecycle.sendtime")]
	static void SendTime(Players.Player player)
	{
		NetworkWrapper.Send(GetTimePacket(), player, NetworkMessageReliability.ReliableWithBuffering);
	}

	/// <summary>
	/// S->C ReceiveTimeData: u16 message id, u64 DateTime ticks of Now (the client's
	/// TimeCycle.UpdateTime(long)).
	/// </summary>
	static byte[] GetTimePacket()
	{
		using (ByteBuilder builder = ByteBuilder.Get())
		{
			builder.Write((ushort)ClientMessageType.ReceiveTimeData);
			builder.Write((ulong)Now.Ticks);
			return builder.ToArray();
		}
	}
}
