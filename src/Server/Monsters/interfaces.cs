using Welremex;
using Welremex.Collections;
using static Players;
using UnityEngine;

namespace Server.Monsters
{
    /// <summary>
    /// Defines a basic monster or NPC.
    /// </summary>
    public interface IMonster
    {
        /// <summary>
        /// Gets the current position of the monster.
        /// </summary>
        Vector3 Position { get; }

        /// <summary>
        /// Gets the target position to attack.
        /// </summary>
        Vector3 PositionToAimFor { get; }

        /// <summary>
        /// Gets the original player target.
        /// </summary>
        Player OriginalGoal { get; }

        /// <summary>
        /// Gets the ID of the monster.
        /// </summary>
        int ID { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is valid.
        /// </summary>
        bool IsValid { get; }

        /// <summary>
        /// Gets the total health of the monster.
        /// </summary>
        float TotalHealth { get; }

        /// <summary>
        /// Gets the current health of the monster.
        /// </summary>
        float CurrentHealth { get; }

        /// <summary>
        /// Gets the movement speed of the monster.
        /// </summary>
        float MovementSpeed { get; }

        /// <summary>
        /// Updates the monster per frame.
        /// </summary>
        bool Update();

        /// <summary>
        /// Gets called upon discarding.
        /// </summary>
        void OnDiscard();

        /// <summary>
        /// Causes the monster to take a hit.
        /// </summary>
        /// <param name="damage">Amount of damage the monster takes before effects like armor.</param>
        void OnHit(float damage);

        /// <summary>
        /// Gets called when the monster entity is ragdolled (like a dead body).
        /// </summary>
        void OnRagdoll();

        /// <summary>
        /// Gets the temp-values of a monster.
        /// </summary>
        /// <param name="allocateIfNull">Allocate temp-values if null</param>
        /// <returns>Temp-values</returns>
        BoxedDictionary GetTempValues(bool allocateIfNull = false);

        /// <summary>
        /// Sets the temp-values of a monster.
        /// </summary>
        /// <param name="dict">Temp-values</param>
        void SetTempValues(BoxedDictionary dict);
    }

    /// <summary>
    /// Basic monster spawner.
    /// </summary>
    public interface IMonsterSpawner
    {
        /// <summary>
        /// Updates the spawner per frame.
        /// </summary>
        void Update();
    }
}
