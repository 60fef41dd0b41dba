namespace Shared;

/// <summary>
/// Update kinds for meshed objects: interpolated moves, optionally auto-rotated, plus done and
/// delete.
/// </summary>
public enum EMeshedUpdateType : byte {
    MoveToInterpolatedPosition = 0,
    MoveToInterpolatedPositionAutoRotation = 1,
    MoveOnceInterpolatedPosition = 2,
    MoveOnceInterpolatedPositionAutoRotation = 3,
    Done = 4,
    Delete = 5
}
