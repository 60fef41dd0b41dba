namespace Welremex.JSON;

/// <summary>
/// Node kinds used by the JSON code: object, array or value.
/// </summary>
public enum NodeType {
    Invalid = 0,
    Object = 1,
    Array = 2,
    Value = 3
}
