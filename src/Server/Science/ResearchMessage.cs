namespace Server.Science
{
    /// <summary>
    /// Tags in the personal research message (S->C ReceiveResearchablesPersonal): the first byte
    /// says initial or delta, then Progress / ActiveResearch records (string key, s32 progress)
    /// until EOF.
    /// </summary>
    public enum ResearchMessage : byte
    {
        PlayerScienceStateInitial,
        PlayerScienceStateDelta,
        Progress,
        ActiveResearch,
        EOF
    }
}
