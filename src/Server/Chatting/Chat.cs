using General.Networking;

namespace Welremex.Chatting
{
	/// <summary>
	/// Server chat: a message is the sender type and the text (S->C Chat).
	/// </summary>
	public static class Chat
	{
		public static void Send(Players.Player player, string message, ChatSenderType type)
		{
			NetworkWrapper.Send(ToBytes(message, type), player, NetworkMessageReliability.ReliableWithBuffering);
		}

		public static void SendToAll(string message, ChatSenderType type)
		{
			Players.SendToAll(ToBytes(message, type), NetworkMessageReliability.ReliableWithBuffering);
		}

		public static void SendToAllBut(Players.Player exception, string message, ChatSenderType type)
		{
			Players.SendToAllBut(ToBytes(message, type), exception, NetworkMessageReliability.ReliableWithBuffering);
		}

		/// <summary>
		/// The client sends its text; one starting with "/" is a command, anything else goes to
		/// everyone with the sender's name in front.
		/// </summary>
		public static void Receive(Players.Player player, ByteReader reader)
		{
			string text = reader.ReadString();
			if (text.StartsWith("/"))
			{
				ChatCommands.CommandManager.TryProcess(player, text);
			}
			else
			{
				SendToAll(string.Format("{0}: {1}", player, text), player.ID == NetworkID.LocalHost ? ChatSenderType.Local : ChatSenderType.Steam);
			}
		}

		static byte[] ToBytes(string message, ChatSenderType type)
		{
			using (ByteBuilder builder = ByteBuilder.Get())
			{
				builder.Write((ushort)ClientMessageType.Chat);
				builder.Write((byte)type);
				builder.Write(message);
				return builder.ToArray();
			}
		}
	}
}
