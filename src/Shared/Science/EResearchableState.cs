namespace Shared.Science;

/// <summary>
/// Research item states: invalid, unavailable, available to start, or complete.
/// </summary>
public enum EResearchableState : byte {
    Invalid = 0,
    Unavailable = 1,
    Available = 2,
    Complete = 3
}
