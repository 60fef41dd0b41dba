/*
 * Settings for a monster NPC type: its id, its movement speed, and its own albedo, normal and
 * special texture names, all filled by NPCType.ParseSettings.
 */
using Welremex;
using UnityEngine;

namespace Client.NPCs
{
	public class NPCTypeMonsterSettings : INPCTypeSettings
	{
        public ushort type;
		public float movementSpeed;
		public string albedo;
		public string normal;
		public string special;
    }
}
