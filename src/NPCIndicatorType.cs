/// <summary>
/// Per-NPC indicator kinds in one byte; number 2 has no member.
/// </summary>
public enum NPCIndicatorType : byte {
    None = 0,
    Crafted = 1,
    NoFuel = 3,
    MissingItem = 4,
    SuccessIdle = 5,
    NoPath = 6,
    ScienceProgress = 7,
    Health = 8
}
