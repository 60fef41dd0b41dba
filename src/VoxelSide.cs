/*
 * One bit per cube face, so faces combine with bitwise OR; All sets the six bits, and Top, Bottom,
 * Left, Right, Front and Back alias existing bits.
 */
using System;

[Flags]
public enum VoxelSide : byte {
    None = 0,
    xPlus = 1,
    xMin = 2,
    yPlus = 4,
    yMin = 8,
    zPlus = 16,
    zMin = 0x20,
    All = 0x3F,
    Top = yPlus, Bottom = yMin, Left = xMin, Right = xPlus, Front = zPlus, Back = zMin
}
