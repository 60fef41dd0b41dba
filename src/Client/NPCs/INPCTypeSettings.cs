namespace Client.NPCs
{
	/// <summary>
	/// The settings of one NPC type as the server sent them (S->C ReceiveNPCTypes).
	/// </summary>
	public interface INPCTypeSettings
	{
	}
}
