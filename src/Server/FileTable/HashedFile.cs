/*
 * Describes one cached file by its path, type, bytes and hex hash, and streams it to a player.
 * SendTo splits the bytes into 32768-byte packets, and each packet repeats the header so it can be
 * matched on its own.
 */
using System;
using Welremex;

namespace Server.FileTable
{
    public struct HashedFile : IEquatable<HashedFile>
    {
        public string path;
        public string hashString;
        public byte[] data;
        public global::Shared.ECachedFileType fileType;

        private const int MaxPacketSize = 32768;

        public HashedFile(string path, byte[] data, byte[] hash, global::Shared.ECachedFileType fileType)
        {
            this.fileType = fileType;
            this.path = path;
            this.data = data;
            // BitConverter gives pairs like "0A-FF"; removing the dashes leaves one unbroken
            // uppercase hex string.
            this.hashString = BitConverter.ToString(hash).Replace("-", String.Empty);
        }

        public int PacketCount
        {
            get
            {
                // Ceiling division: 70000 bytes gives 2 + 1 = 3 packets. An empty array gives 0
                // packets, so SendTo then sends nothing.
                return ((this.data.Length / HashedFile.MaxPacketSize) + ((this.data.Length % HashedFile.MaxPacketSize != 0) ? 1 : 0));
            }
        }

        public bool Equals(HashedFile other)
        {
            // Equality looks only at the hash text, so path, data and type are ignored.
            return this.hashString.Equals(other.hashString);
        }

        public void SendTo(Players.Player player, int totalPackets = 0)
        {
            using (ByteBuilder builder = ByteBuilder.Get())
            {
                for (int i = 0, iCount = PacketCount; i < iCount; i++)
                {
                    int byteLocation = (HashedFile.MaxPacketSize * i);
                    // The last packet carries only the remainder: for 70000 bytes, packet 2 starts
                    // at 65536 and carries 4464 bytes.
                    int maxForThisPacket = Welremex.Math.Min(HashedFile.MaxPacketSize, (this.data.Length - byteLocation));
                    builder.Write((ushort)General.Networking.ClientMessageType.ReceiveCacheFile);
                    builder.Write(totalPackets);
                    builder.Write(this.hashString);
                    builder.Write(i);
                    // Only the first packet includes the total byte length.
                    if (i == 0)
                    {
                        builder.Write(this.data.Length);
                    }
                    builder.Write(this.data, byteLocation, maxForThisPacket);
                    NetworkWrapper.Send(builder.ToArray(), player, NetworkMessageReliability.ReliableWithBuffering);
                    // Resetting lets the one pooled builder start each packet empty.
                    builder.Reset();
                }
            }
        }
    }
}
