/*
 * Origin of a chat message in one byte: Steam, local or server.
 */
namespace Welremex.Chatting;

public enum ChatSenderType : byte {
    Invalid = 0,
    Steam = 1,
    Local = 2,
    Server = 3
}
