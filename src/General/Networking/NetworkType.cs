/*
 * Kinds of network session, covering Steam online, singleplayer, LAN and Steam LAN.
 */
namespace General.Networking;

public enum NetworkType {
    Invalid = 0,
    SteamOnline = 1,
    Singleplayer = 2,
    LAN = 3,
    SteamLAN = 4
}
