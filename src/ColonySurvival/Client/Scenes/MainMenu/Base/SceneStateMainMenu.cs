/*
 * Identifies the active main menu screen using explicit, non-contiguous numeric values.
 */
namespace ColonySurvival.Client.Scenes.MainMenu.Base;

public enum SceneStateMainMenu {
    Unloaded = 0,
    Base = 1,
    Singleplayer = 3,
    Multiplayer = 5,
    Settings = 7,
    Info = 9
}
