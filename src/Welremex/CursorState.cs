/*
 * Cursor bit flags, where VisibleLocked equals Locked combined with Visible.
 */
using System;

namespace Welremex;

[Flags]
public enum CursorState {
    None = 0,
    Locked = 1,
    Visible = 2,
    VisibleLocked = 3,
    HiddenLocked = 1,
    VisibleUnlocked = 2,
    HiddenUnlocked = 0
}
