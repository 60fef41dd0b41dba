using System;
using UnityEngine;
using static ModLoader;

namespace Server.MeshedObjects
{
    /// <summary>
    /// Equality is by object ID only; the type is ignored.
    /// </summary>
    public struct ClientMeshedObject : IEquatable<ClientMeshedObject>
    {
        private MeshedObjectID objectID;
        private MeshedObjectType objectType;

        public ClientMeshedObject(MeshedObjectType type)
        {
            this.objectID = MeshedObjectID.GetNew();
            this.objectType = type;
        }

        public MeshedObjectID ObjectID
        {
            get { return this.objectID; }
        }
        public MeshedObjectType ObjectType
        {
            get { return this.objectType; }
        }

        public bool Equals(ClientMeshedObject other)
        {
            return this.ObjectID.ID == other.ObjectID.ID;
        }

        /// <summary>
        /// This function will take the start position and go linearlly to the end position in deltaTime seconds.
        /// </summary>
        public void SendMoveToInterpolated(Vector3 start, Vector3 end, float deltaTime, MeshedObjectTypeSettings settings = null)
        {
            if (settings == null)
                settings = objectType.Settings;
            using (Welremex.ByteBuilder builder = Welremex.ByteBuilder.Get())
            {
                builder.Write((ushort)General.Networking.ClientMessageType.MeshedObjectUpdate);
                builder.Write((byte)0);//type of packet
                builder.Write(objectType.type);
                builder.Write(objectID.ID);
                builder.Write(deltaTime);
                builder.Write(start);
                builder.Write(end);
                Players.SendToNearby(new Welremex.Vector3Int(end), builder.ToArray(), settings.sendUpdateRadius, NetworkMessageReliability.ReliableWithBuffering);
            }
        }

        /// <summary>
        /// This function will take the start position and go linearlly to the end position in deltaTime seconds, while also adjusting the rotation to be in the direction that it's travelling
        /// </summary>
        public void SendMoveToInterpolatedAutoDirection(Vector3 start, Vector3 end, float deltaTime, MeshedObjectTypeSettings settings = null)
        {
            if (settings == null)
                settings = objectType.Settings;
            using (Welremex.ByteBuilder builder = Welremex.ByteBuilder.Get())
            {
                builder.Write((ushort)General.Networking.ClientMessageType.MeshedObjectUpdate);
                builder.Write((byte)1);//type of packet
                builder.Write(objectType.type);
                builder.Write(objectID.ID);
                builder.Write(deltaTime);
                builder.Write(start);
                builder.Write(end);
                Players.SendToNearby(new Welremex.Vector3Int(start), builder.ToArray(), settings.sendUpdateRadius, NetworkMessageReliability.ReliableWithBuffering);
            }
        }

        /// <summary>
        /// This function will move a new object once from start to end in time seconds and will automatically generate a MeshedObjectID for you
        /// </summary>
        public static void SendMoveOnceInterpolatedPosition(Vector3 start, Vector3 end, float time, MeshedObjectTypeSettings type)
        {
            MeshedObjectID newId = MeshedObjectID.GetNew();
            using (Welremex.ByteBuilder builder = Welremex.ByteBuilder.Get())
            {
                builder.Write((ushort)General.Networking.ClientMessageType.MeshedObjectUpdate);
                builder.Write((byte)2);//type of packet
                builder.Write(type.associatedType.type);
                builder.Write(newId.ID);
                builder.Write(time);
                builder.Write(start);
                builder.Write(end);
                Players.SendToNearby(new Welremex.Vector3Int(start), builder.ToArray(), type.sendUpdateRadius, NetworkMessageReliability.ReliableWithBuffering);
            }
        }

        /// <summary>
        /// This function will move a new object once from start to end in time seconds and will automatically generate a MeshedObjectID for you, and also adjust the rotation to be in the direction that it's travelling
        /// </summary>
        public static void SendMoveOnceInterpolatedPositionAutoRotation(Vector3 start, Vector3 end, float time, MeshedObjectTypeSettings type)
        {
            MeshedObjectID newId = MeshedObjectID.GetNew();
            using (Welremex.ByteBuilder builder = Welremex.ByteBuilder.Get())
            {
                builder.Write((ushort)General.Networking.ClientMessageType.MeshedObjectUpdate);
                builder.Write((byte)3);//type of packet
                builder.Write(type.associatedType.type);
                builder.Write(newId.ID);
                builder.Write(time);
                builder.Write(start);
                builder.Write(end);
                Players.SendToNearby(new Welremex.Vector3Int(start), builder.ToArray(), type.sendUpdateRadius, NetworkMessageReliability.ReliableWithBuffering);
            }
        }
    }
}
