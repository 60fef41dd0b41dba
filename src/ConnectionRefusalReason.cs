/// <summary>
/// Reasons a connection can be refused, with client-side and server-side version mismatches kept
/// distinct.
/// </summary>
public enum ConnectionRefusalReason : ushort {
    Invalid = 0,
    MaxPlayerCount = 1,
    NotOnWhiteList = 2,
    BlackListed = 3,
    VersionMismatchFromClient = 4,
    Incompatible = 5,
    VersionMismatchFromServer = 6
}
