/*
 * Implemented by objects that can reload their values when settings change.
 */
namespace General.Settings;

public interface IVariableTrackable {
    void ReloadSettings();
}
