/*
 * Numbers meshed object types in the order they are registered, and lets their settings be looked
 * up by number or by key. The full table is serialized once into a cached packet, which each
 * connecting player receives. Registering a type clears that cache so the next send rebuilds it.
 */
using System;
using static ModLoader;
using Welremex;
using System.Collections.Generic;

namespace Server.MeshedObjects
{
    [ModLoader.ModManager]
    public struct MeshedObjectType : IEquatable<MeshedObjectType>
    {
        public ushort type;
        private const ushort IDMin = 1;
        private const ushort IDMax = ushort.MaxValue - 1;
        private static ushort IDNext = 1;
        public static Dictionary<ushort, MeshedObjectTypeSettings> RegisteredTypesByUShort = new Dictionary<ushort, MeshedObjectTypeSettings>();
        public static Dictionary<string, MeshedObjectTypeSettings> RegisteredTypesByKey = new Dictionary<string, MeshedObjectTypeSettings>();
        private static byte[] tablePackage;

        public MeshedObjectType(ushort type)
        {
            this.type = type;
        }

        /// <summary>
        /// Uses the dictionary indexer, so an unregistered number throws KeyNotFoundException.
        /// </summary>
        public MeshedObjectTypeSettings Settings
        {
            get
            {
                return GetSettings(this.type);
            }
        }


        public bool Equals(MeshedObjectType other)
        {
            return this.type == other.type;
        }

        public static MeshedObjectTypeSettings GetSettings(MeshedObjectType type)
        {
            return MeshedObjectType.RegisteredTypesByUShort[type.type];
        }

        public static MeshedObjectTypeSettings GetSettings(ushort key)
        {
            return MeshedObjectType.RegisteredTypesByUShort[key];
        }

        public static MeshedObjectTypeSettings GetSettings(string key)
        {
            return MeshedObjectType.RegisteredTypesByKey[key];
        }

        public static MeshedObjectType Register(MeshedObjectTypeSettings settings)
        {
            // Clears the cached packet so the next SendTable includes this type.
            tablePackage = null;
            // Numbers are handed out in order from 1, so the first type registered gets 1.
            settings.associatedType = new MeshedObjectType(IDNext++);
            RegisteredTypesByUShort[settings.associatedType.type] = settings;
            // A repeated key replaces the entry in the key map, but the older number stays in the
            // number map.
            RegisteredTypesByKey[settings.key] = settings;
            return settings.associatedType;
        }

        public static void SendTable(Players.Player player)
        {
            if (tablePackage == null)
            {
                using (Welremex.ByteBuilder builder = Welremex.ByteBuilder.Get())
                {
                    builder.Write((ushort)General.Networking.ClientMessageType.MeshedObjectTable);
                    // The key map is serialized, so each distinct key is written once, as a count
                    // followed by its entries.
                    builder.Write(RegisteredTypesByKey.Count);
                    foreach (MeshedObjectTypeSettings set in RegisteredTypesByKey.Values)
                    {
                        set.WriteTo(builder);
                    }
                    tablePackage = builder.ToArray();
                }
            }
            NetworkWrapper.Send(tablePackage, player, NetworkMessageReliability.ReliableWithBuffering);
        }

        [ModLoader.ModCallback(ModLoader.EModCallbackType.OnPlayerConnectedLate, "welremex.server.meshedobjects.sendtable")]
        static void OnPlayerConnectedLate(Players.Player player)
        {
            SendTable(player);
        }
    }
}
