/*
 * Playback states of Steam audio: undefined, playing, paused or idle.
 */
namespace Steamworks;

public enum AudioPlayback_Status {
    AudioPlayback_Undefined = 0,
    AudioPlayback_Playing = 1,
    AudioPlayback_Paused = 2,
    AudioPlayback_Idle = 3
}
