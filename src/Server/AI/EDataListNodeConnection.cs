/*
 * Packs a node's links to its four horizontal neighbours into one byte, two bits per direction:
 * left in the low pair, then right, forward, back. Each pair holds Down, Forward or Up (1, 2, 3
 * shifted), so RightUp is 3 << 2 = 12.
 */
using System;
using System.Runtime.CompilerServices;

using Welremex;
using Welremex.Threading;
using Welremex.Collections;
using static Welremex.Math;
using Welremex.Helpers;

namespace Server.AI
{
    [Flags]
    public enum EDataListNodeConnection : byte
    {
        None = 0,
        AllX = LeftMask | RightMask,
        X = LeftMask,
        _X = RightMask,
        AllZ = ForwardMask | BackMask,
        Z = ForwardMask,
        _Z = BackMask,

        LeftDown = 1,
        LeftForward = 2,
        LeftUp = 3,
        LeftMask = 3,

        RightDown = 4,
        RightForward = 8,
        RightUp = 12,
        RightMask = 12,

        ForwardDown = 16,
        ForwardForward = 32,
        ForwardUp = 48,
        ForwardMask = 48,

        BackDown = 64,
        BackForward = 128,
        BackUp = 192,
        BackMask = 192
    }
}
