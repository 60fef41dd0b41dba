/// <summary>
/// Differs from the byte-backed Welremex.Selecting.SelectionType; qualify names where both are in
/// scope.
/// </summary>
public enum SelectionType : ushort {
    Invalid = 0,
    AreaDeletion = 1,
    MakeFarmer = 2
}
