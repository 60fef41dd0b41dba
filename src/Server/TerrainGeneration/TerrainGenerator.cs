/*
 * Forwards each late player connection to the configured terrain generator so it starts sending
 * that player biome data.
 */
using static ModLoader;
using Welremex;
using System.Collections.Concurrent;
using Server.NPCs;
using Server.Monsters;
using Server.Science;

namespace Server.TerrainGeneration
{
    [ModManager]
    public static class TerrainGenerator
    {
        /// <summary>
        /// Must be assigned before players connect, because the callback calls it without a check.
        /// </summary>
        public static ITerrainGenerator UsedGenerator;

        [ModCallback (EModCallbackType.OnPlayerConnectedLate, "welremex.server.terraingenerator.startsendingbiomedata")]
        static void StartSendingBiomeData(Players.Player player)
        {
            UsedGenerator.StartSendingBiomeData (player);
        }
    }
}
