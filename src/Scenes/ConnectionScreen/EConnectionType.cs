/*
 * How a connection is made: singleplayer, local host or Steam.
 */
namespace Scenes.ConnectionScreen;

public enum EConnectionType {
    Invalid = 0,
    Singleplayer = 1,
    LocalHost = 2,
    Steam = 3
}
