/*
 * Wraps a ushort index that names an NPC type, and keeps two static tables shared by every value:
 * settings by index and types by key name. AddSettings fills both tables. The static constructor
 * registers three built-in types before any member is used. A later AddSettings call with the same
 * index or key name overwrites the earlier entry. TryGetSettings looks up the index and casts the
 * settings to the requested type, IsLaborer builds on TryGetSettings, and GetServerPacket writes
 * the whole table for clients.
 */
using System;
using System.Collections.Generic;
using Welremex;
using General.Networking;
using UnityEngine;

namespace Server.NPCs
{
    /// <summary>
    /// An NPC type by index; the settings of each index are registered with AddSettings. Index 0 is
    /// no type (what GetByKeyNameOrDefault gives for an unknown key).
    /// </summary>
    public struct NPCType : IEquatable<NPCType>
    {
        private ushort type;

        /// <summary>
        /// Keyed by each settings object's own Type, so an NPCType must carry that index to find
        /// them.
        /// </summary>
        static Dictionary<ushort, INPCTypeSettings> settingsByType = new Dictionary<ushort, INPCTypeSettings>();
        static Dictionary<string, NPCType> typesByKeyName = new Dictionary<string, NPCType>();

        static NPCType()
        {
            AddSettings(new NPCTypeStandardSettings
            {
                type = 1,
                keyName = "welremex.laborer",
                printName = "Laborer",
                movementSpeed = 2.5f,
                maskColor0 = new Color32(90, 60, 40, 255),
                maskColor1 = new Color32(60, 80, 120, 255),
                isLaborer = true
            });
            AddSettings(new NPCTypeStandardSettings
            {
                type = 2,
                keyName = "welremex.networkplayer",
                printName = "Player",
                movementSpeed = 10f,
                maskColor0 = new Color32(120, 30, 30, 255),
                maskColor1 = new Color32(40, 40, 40, 255)
            });
            // The zombie sets no mask colours and no isLaborer, so those keep
            // NPCTypeStandardSettings' defaults.
            AddSettings(new NPCTypeStandardSettings
            {
                type = 3,
                keyName = "welremex.monsters.zombie",
                printName = "Zombie",
                movementSpeed = 2f,
                isMonster = true
            });
        }

        public NPCType(ushort type)
        {
            this.type = type;
        }

        public ushort Type
        {
            get { return type; }
        }

        public bool IsLaborer
        {
            get
            {
                NPCTypeStandardSettings settings;
                // False both when the index has no settings and when its settings are not
                // NPCTypeStandardSettings; e.g. type 1 gives true through its isLaborer.
                return TryGetSettings(out settings) && settings.isLaborer;
            }
        }

        public bool TryGetSettings<T>(out T settings) where T : INPCTypeSettings
        {
            INPCTypeSettings raw;
            // The is check makes a lookup with the wrong T return false instead of throwing;
            // settings is then default(T), which is null for a class T.
            if (settingsByType.TryGetValue(type, out raw) && raw is T)
            {
                settings = (T)raw;
                return true;
            }
            settings = default(T);
            return false;
        }

        public bool Equals(NPCType other)
        {
            return type == other.type;
        }

        public static void AddSettings(INPCTypeSettings settings)
        {
            // Both indexers overwrite, so registering an index or a key name twice keeps the last
            // settings. A key name registered earlier for a reused index stays in typesByKeyName.
            settingsByType[settings.Type] = settings;
            typesByKeyName[settings.KeyName] = new NPCType(settings.Type);
        }

        public static NPCType GetByKeyNameOrDefault(string keyName)
        {
            NPCType result;
            // An unknown key leaves result at its default, type 0. A null keyName makes the
            // dictionary throw ArgumentNullException.
            typesByKeyName.TryGetValue(keyName, out result);
            return result;
        }

        /// <summary>
        /// ReceiveNPCTypes: the three NPC texture paths, then every type as u16 index and its settings.
        /// </summary>
        public static byte[] GetServerPacket()
        {
            using (ByteBuilder b = ByteBuilder.Get())
            {
                b.Write((ushort)ClientMessageType.ReceiveNPCTypes);
                b.Write(NPCTypeStandardSettings.AlbedoTexture);
                b.Write(NPCTypeStandardSettings.NormalTexture);
                b.Write(NPCTypeStandardSettings.SpecialTexture1);
                // The count is passed as an int, unlike the ushort indices that follow it.
                b.Write(settingsByType.Count);
                // Each entry carries its own index, so the receiver does not rely on the
                // dictionary's enumeration order.
                foreach (KeyValuePair<ushort, INPCTypeSettings> pair in settingsByType)
                {
                    b.Write(pair.Key);
                    pair.Value.WriteTo(b);
                }
                // ToArray is taken inside the using block, before the builder is disposed.
                return b.ToArray();
            }
        }
    }
}
