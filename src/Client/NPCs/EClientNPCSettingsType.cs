namespace Client.NPCs
{
	/// <summary>
	/// Kind byte of each entry of S->C ReceiveNPCTypes; the server writes these values.
	/// </summary>
	public enum EClientNPCSettingsType : byte
	{
		Normal = 0,
		Monster = 1
	}
}
