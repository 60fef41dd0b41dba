/*
 * Scene path constants used to locate scenes by name. The three folder constants are the shared
 * prefixes that the full paths repeat as literal text, so changing a folder means editing every
 * path that starts with it. The settings and info paths sit under the main menu folder, while the
 * escape menu path sits directly under the scenes folder rather than the ingame folder.
 */
namespace ColonySurvival.Client.Scenes;

public static class SceneNames {
    public const string FolderScenes = "Scenes/";
    public const string FolderMainMenu = "Scenes/MainMenu/";
    public const string FolderIngame = "Scenes/Ingame/";
    public const string MainMenuSinglePlayer = "Scenes/MainMenu/SinglePlayer";
    public const string MainMenuMultiplayer = "Scenes/MainMenu/Multiplayer";
    public const string MainMenuBase = "Scenes/MainMenu/Base";
    public const string SettingsMenu = "Scenes/MainMenu/Settings";
    public const string InfoMenu = "Scenes/MainMenu/Info";
    public const string ConnectingScreen = "Scenes/ConnectingScreen";
    public const string LoadingScreen = "Scenes/LoadingScreen";
    public const string FirstPersonMenu = "Scenes/Ingame/FirstPerson";
    public const string EscapeMenu = "Scenes/EscapeMenu";
}
