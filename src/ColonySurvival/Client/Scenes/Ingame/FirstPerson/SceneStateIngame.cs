/*
 * Ingame scene state as bit flags, so first person and escape menu can combine.
 */
using System;

namespace ColonySurvival.Client.Scenes.Ingame.FirstPerson;

[Flags]
public enum SceneStateIngame {
    None = 0,
    FirstPerson = 1,
    EscapeMenu = 2
}
