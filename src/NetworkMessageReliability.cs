/// <summary>
/// Delivery modes for network messages, from unreliable without delay to reliable with buffering.
/// </summary>
public enum NetworkMessageReliability {
    Unreliable = 0,
    UnreliableNoDelay = 1,
    Reliable = 2,
    ReliableWithBuffering = 3
}
