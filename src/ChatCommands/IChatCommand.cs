/*
 * Contract for chat commands: a match test, then an attempt to run.
 */
namespace ChatCommands
{
    public interface IChatCommand
    {
        bool IsCommand(string chat);
        bool TryDoCommand(Players.Player player, string chat);
    }
}
