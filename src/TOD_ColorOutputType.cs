/// <summary>
/// Whether color output is written raw or with dithering applied.
/// </summary>
public enum TOD_ColorOutputType {
    Raw = 0,
    Dithered = 1
}
