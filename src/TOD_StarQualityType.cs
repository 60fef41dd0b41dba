/// <summary>
/// Star rendering quality levels, ordered low to high as values 0-2.
/// </summary>
public enum TOD_StarQualityType {
    Low = 0,
    Medium = 1,
    High = 2
}
