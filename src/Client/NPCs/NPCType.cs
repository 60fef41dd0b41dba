/*
 * Identifies an NPC type by its ushort id and looks up its client settings in a static table
 * shared by all NPCType values. RequestTypes asks the server for the table once, ParseSettings
 * fills it from the reply, and Reset empties it.
 */
using Welremex;
using System;
using System.Collections.Generic;

namespace Client.NPCs
{
    public struct NPCType : IEquatable<NPCType>
    {
        private ushort type;

        public NPCType(ushort type)
        {
            this.type = type;
        }

        public ushort Type
        {
            get { return this.type; }
            set { this.type = value; }
        }

        /// <summary>
        /// Casts the stored settings to T, which throws InvalidCastException if the entry belongs
        /// to the other settings class; for an unknown id it returns false with default(T).
        /// </summary>
        public bool TryGetSettings<T>(out T settings) where T : INPCTypeSettings
        {
            INPCTypeSettings settingsAsInterface;
            if (NPCTypes.TryGetValue(type, out settingsAsInterface))
            {
                settings = (T)settingsAsInterface;
                return true;
            }
            settings = default(T);
            return false;
        }

        public bool TryGetRawSettings(out INPCTypeSettings settings)
        {
            return NPCTypes.TryGetValue(type, out settings);
        }

        public bool Equals(NPCType other)
        {
            return this.type == other.type;
        }


        public static Dictionary<ushort, INPCTypeSettings> NPCTypes = new Dictionary<ushort, INPCTypeSettings>();

        public static bool IsReceived(NPCType type)
        {
            return NPCTypes.ContainsKey(type.type);
        }

        /// <summary>
        /// Blocks repeat requests until ParseSettings or Reset clears it.
        /// </summary>
        static bool didRequest = false;

        public static void RequestTypes()
        {
            if (didRequest)
                return;
            didRequest = true;

            using (var builder = ByteBuilder.Get())
            {
                builder.Write((ushort)General.Networking.ServerMessageType.RequestNPCTypes);
                ClientWrapper.Send(builder.ToArray(), NetworkMessageReliability.Reliable);
            }
        }

        /// <summary>
        /// Wire layout is three texture name strings for normal NPCs and an S32 count, then for
        /// each entry a U16 id, a U8 entry kind and that kind's fields. An entry with an existing
        /// id replaces the old one; other existing entries stay.
        /// </summary>
        public static void ParseSettings(ByteReader r)
        {
            didRequest = false;
            NPCTypeNormalSettings.AlbedoTexture = r.ReadString();
            NPCTypeNormalSettings.NormalTexture = r.ReadString();
            NPCTypeNormalSettings.SpecialTexture1 = r.ReadString();
            int count = r.ReadS32();
            while (count-- > 0)
            {
                ushort type = r.ReadU16();
                EClientNPCSettingsType entryType = (EClientNPCSettingsType)r.ReadU8();
                switch (entryType)
                {
                    case EClientNPCSettingsType.Normal:
                        // Object initializers run in written order, so the reads here follow the
                        // wire order of the fields.
                        NPCTypes[type] = new NPCTypeNormalSettings()
                        {
                            type = type,
                            movementSpeed = r.ReadF32(),
                            maskColor0 = r.ReadColor32(),
                            maskColor1 = r.ReadColor32()
                        };
                        break;
                    case EClientNPCSettingsType.Monster:
                        NPCTypes[type] = new NPCTypeMonsterSettings()
                        {
                            type = type,
                            movementSpeed = r.ReadF32(),
                            albedo = r.ReadString(),
                            normal = r.ReadString(),
                            special = r.ReadString()
                        };
                        break;
                }
            }
        }

        /// <summary>
        /// Replaces the dictionary instead of clearing it, so any reference still held to the old
        /// one keeps its entries.
        /// </summary>
        public static void Reset()
        {
            NPCTypes = new Dictionary<ushort, INPCTypeSettings>();
            didRequest = false;
        }
    }
}
