/*
 * Steps of the connection screen, from reload or timeout triggers through file table filling to
 * done.
 */
namespace Scenes.ConnectionScreen;

public enum EConnectionState {
    None = 0,
    TriggerReload = 1,
    TriggerTimeOut = 2,
    WaitingOnReloadToMenu = 3,
    ConnectionAccepted = 4,
    RequestedFileTable = 5,
    FillingFileTable = 6,
    FinalFrame = 7,
    Done = 8
}
