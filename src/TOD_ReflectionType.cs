/// <summary>
/// Reflection source options: none at all, or a cubemap for reflections.
/// </summary>
public enum TOD_ReflectionType {
    None = 0,
    Cubemap = 1
}
