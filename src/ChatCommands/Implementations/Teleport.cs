using General.Networking;
using UnityEngine;
using Welremex;

namespace ChatCommands.Implementations
{
	public static class Teleport
	{
		/// <summary>
		/// Moves the player to its first banner, or to the spawn location if it has none, and sends
		/// the position to its client.
		/// </summary>
		public static void TeleportToBase(Players.Player player)
		{
			Banner banner = BannerTracker.Get(player);
			Vector3 position = banner != null ? banner.KeyLocation.Vector : Server.TerrainGeneration.TerrainGenerator.UsedGenerator.GetSpawnLocation(player);
			player.Position = position;
			using (ByteBuilder builder = ByteBuilder.Get())
			{
				builder.Write((ushort)ClientMessageType.ReceivePosition);
				builder.Write(position);
				NetworkWrapper.Send(builder.ToArray(), player, NetworkMessageReliability.ReliableWithBuffering);
			}
		}
	}
}
