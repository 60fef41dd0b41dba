/*
 * Lets a chat handler test a chat line and report whether it recognized it.
 */
namespace Chat;

public interface IChatCommand {
    bool TryIfCommand(string chatItem);
}
