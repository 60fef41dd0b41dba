using System;
using General;
using General.Networking;
using Steamworks;
using Welremex;

/// <summary>
/// The server's use of Steam for the Steam network types: Initialize starts the Steam API and then
/// raises OnComplete; a server that cannot start Steam quits. Update runs the Steam callbacks, and
/// FlushBuffers pushes out the buffered sends of the frame.
/// </summary>
public static class SteamManager
{
	static bool isInitialized;

	public static event Action OnComplete;

	public static void Initialize(NetworkType type)
	{
		if (!SteamAPI.Init())
		{
			Log.WriteError("Could not initialize Steam for network type {0}; is Steam running?", type);
			Application.QueueKill();
			return;
		}
		isInitialized = true;
		Application.OnQuit(AppQuitPriority.Late, SteamAPI.Shutdown, "Shutting down Steam");
		Log.Write("Initialized Steam");
		if (OnComplete != null)
		{
			OnComplete();
		}
	}

	public static void Update()
	{
		if (isInitialized)
		{
			SteamAPI.RunCallbacks();
		}
	}

	/// <summary>
	/// A reliable BufferFlush to every player makes Steam send what it buffered for them.
	/// </summary>
	public static void FlushBuffers()
	{
		if (!isInitialized)
		{
			return;
		}
		using (ByteBuilder builder = ByteBuilder.Get())
		{
			builder.Write((ushort)ClientMessageType.BufferFlush);
			Players.SendToAll(builder.ToArray(), NetworkMessageReliability.Reliable);
		}
	}
}
