/*
 * Message type identifiers for messages received by the client, stored as ushort. Each member has
 * an explicit number from 0 to 48 with no gaps, so reordering members does not renumber them.
 * Changing or reusing a number changes what any already stored or exchanged value maps to. Both
 * ends must agree on these numbers.
 */
namespace General.Networking;

public enum ClientMessageType : ushort {
    ReceiveChunk = 0,
    ReceiveWorldData = 1,
    ReceivePosition = 2,
    ReceiveTimeData = 3,
    BlockChange = 4,
    PlayerUpdate = 5,
    StockpileUpdate = 6,
    InventoryUpdate = 7,
    PlayAudio = 8,
    NPCPosition = 9,
    NPCRemoval = 10,
    NPCIndicator = 11,
    NPCRagdoll = 12,
    ReceiveAreaData = 13,
    Chat = 14,
    ConnectionAccepted = 15,
    ConnectionMade = 16,
    Dummy = 17,
    DataBedCount = 18,
    DataColonistCount = 19,
    DataLaborerCount = 20,
    DataFoodUsage = 21,
    ReceiveLimits = 22,
    ReceiveLimitMapping = 23,
    SetGrabbingItems = 24,
    ReceiveBiomeData = 25,
    SetPlayerHealth = 26,
    ReceiveForce = 27,
    ReceiveTypeMapping = 28,
    ReceiveBannerPosition = 29,
    SetFlight = 30,
    SetNetworkedName = 31,
    OnDisconnect = 32,
    BufferFlush = 33,
    ConnectionRefused = 34,
    ReceiveCraftingRecipes = 35,
    ReceiveTypes = 36,
    ReceiveServerPerClientSettings = 37,
    ReceiveTextureMapping = 38,
    ReceiveNPCTypes = 39,
    BlockChangeRequestResult = 40,
    ReceiveResearchables = 41,
    ReceiveResearchablesPersonal = 42,
    MeshedObjectUpdate = 43,
    MeshedObjectTable = 44,
    ReceiveCacheTable = 45,
    ReceiveCacheFile = 46,
    ReceiveAudioMapping = 47,
    ReceiveLocalization = 48
}
