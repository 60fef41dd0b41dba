/*
 * Byte-sized selection dimension: two-dimensional or three-dimensional, plus an invalid default.
 */
namespace Welremex.Selecting;

public enum SelectionType : byte {
    Invalid = 0,
    TwoD = 1,
    ThreeD = 2
}
