/*
 * Identifies which escape menu panel is showing, or unloaded when none.
 */
namespace ColonySurvival.Client.Scenes.Ingame.EscapeMenu;

public enum EscapeMenuState {
    Unloaded = 0,
    Base = 1,
    Settings = 2,
    Info = 3
}
