using Welremex;
using static Players;
using UnityEngine;

namespace Server.TerrainGeneration
{
    /// <summary>
    /// Biome Type
    /// </summary>
    public enum EBiomeType
    {
        /// <summary>
        /// Snow is 0, so an uninitialised EBiomeType reads as Snow rather than as an unknown biome.
        /// </summary>
        Snow,
        Tundra,
        Taiga,
        TemperateForest,
        Mediterranean,
        Desert,
        Savanna,
        RainForest,
        /// <summary>
        /// Members have implicit values counted from 0, so inserting or reordering any of them
        /// changes the number behind every later member.
        /// </summary>
        Ocean,
        Shore
    }

    /// <summary>
    /// Tree Type
    /// </summary>
    public enum ETreeType
    {
        /// <summary>
        /// Invalid is 0, so default(ETreeType) is Invalid; None is a separate value for a place
        /// that has no tree.
        /// </summary>
        Invalid,
        None,
        Temperate,
        Taiga,
        Savanna,
        Jungle
    }

    /// <summary>
    /// Defines the interface for the terrain generator.
    /// </summary>
    public interface ITerrainGenerator
    {
        /// <summary>
        /// How many chunks are currently queued for generation.
        /// </summary>
        int QueueSize { get; }
        /// <summary>
        /// Gets the height
        /// </summary>
        /// <param name="x">X</param>
        /// <param name="z">Z</param>
        /// <returns>Height</returns>
        float GetHeight(double x, double z);
        /// <summary>
        /// Starts sending biome data to the player.
        /// </summary>
        /// <param name="player">Player</param>
        void StartSendingBiomeData(Player player);
        /// <summary>
        /// Gets the location for a new player to spawn.
        /// </summary>
        /// <param name="player">Player</param>
        /// <returns>Spawn Location</returns>
        Vector3 GetSpawnLocation(Player player);
        /// <summary>
        /// Queues the chunk for generation.
        /// </summary>
        /// <param name="chunkPosition">Position of the chunk.</param>
        void QueueChunk(Vector3Int chunkPosition);
    }
}
