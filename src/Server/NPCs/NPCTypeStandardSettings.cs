using Welremex;
using UnityEngine;

namespace Server.NPCs
{
    /// <summary>
    /// Settings of a colonist-like NPC type: the shared NPC textures tinted by two mask colours.
    /// </summary>
    public class NPCTypeStandardSettings : INPCTypeSettings
    {
        public static string AlbedoTexture = "gamedata/textures/materials/npcs/albedo.png";
        public static string NormalTexture = "gamedata/textures/materials/npcs/normal.png";
        public static string SpecialTexture1 = "gamedata/textures/materials/npcs/special.png";

        /// <summary>
        /// Entry kind byte the client reads before the settings.
        /// </summary>
        const byte ClientKindNormal = 0;
        const byte ClientKindMonster = 1;

        public ushort type;
        public string keyName;
        public string printName;
        public float movementSpeed;
        public Color32 maskColor0;
        public Color32 maskColor1;
        /// <summary>
        /// Colonists of a laborer type take the open jobs of their colony.
        /// </summary>
        public bool isLaborer;
        /// <summary>
        /// Monsters are sent as the Monster kind: the speed and the three textures, no colours.
        /// </summary>
        public bool isMonster;

        public ushort Type
        {
            get { return type; }
        }

        public string KeyName
        {
            get { return keyName; }
        }

        public string PrintName
        {
            get { return printName; }
        }

        public void WriteTo(ByteBuilder b)
        {
            if (isMonster)
            {
                b.Write(ClientKindMonster);
                b.Write(movementSpeed);
                b.Write(AlbedoTexture);
                b.Write(NormalTexture);
                b.Write(SpecialTexture1);
                return;
            }
            b.Write(ClientKindNormal);
            b.Write(movementSpeed);
            b.Write(maskColor0);
            b.Write(maskColor1);
        }
    }
}
