namespace Shared;

/// <summary>
/// Result of a ray test: missed, hit a block or hit an NPC.
/// </summary>
public enum RayHitType : byte {
    Missed = 0,
    Block = 1,
    NPC = 2
}
