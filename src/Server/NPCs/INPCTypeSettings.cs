using Welremex;

namespace Server.NPCs
{
    /// <summary>
    /// Defines settings for a specific NPC-Type.
    /// </summary>
    public interface INPCTypeSettings
    {
        /// <summary>
        /// Gets the type index
        /// </summary>
        ushort Type { get; }

        /// <summary>
        /// Gets the key name for post install.
        /// </summary>
        string KeyName { get; }

        /// <summary>
        /// Gets the in-game displayed name for the type.
        /// </summary>
        string PrintName { get; }

        /// <summary>
        /// Writes the NPC-type settings to the provided ByteBuilder.
        /// </summary>
        /// <param name="b">Target builder</param>
        void WriteTo(ByteBuilder b);
    }
}
