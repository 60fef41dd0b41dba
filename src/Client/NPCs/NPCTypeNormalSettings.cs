/*
 * Settings for a normal NPC type: its id, movement speed and two mask colours, filled by
 * NPCType.ParseSettings.
 */
using Welremex;
using UnityEngine;

namespace Client.NPCs
{
    public class NPCTypeNormalSettings : INPCTypeSettings
    {
        /// <summary>
        /// Texture names shared by every normal NPC type, overwritten each time a settings table is
        /// parsed.
        /// </summary>
        public static string AlbedoTexture;
        public static string NormalTexture;
        public static string SpecialTexture1;

        public ushort type;
        public float movementSpeed;
        public Color32 maskColor0;
        public Color32 maskColor1;
    }
}
