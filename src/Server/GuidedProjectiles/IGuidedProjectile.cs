using UnityEngine;

namespace Server.GuidedProjectiles
{
    /// <summary>
    /// Projectile that can be controlled by a player.
    /// </summary>
    public interface IGuidedProjectile
    {
        /// <summary>
        /// The ID of this guided projectile.
        /// </summary>
        GuidedProjectileID ID { get; }
        
        /// <summary>
        /// Gets the position of the projectile
        /// </summary>
        Vector3 Position { get; }
        
        /// <summary>
        /// Updates the projectile.
        /// </summary>
        /// <param name="deltaTime">Number of seconds passed since last Update.</param>
        /// <returns>False when the projectile lifetime is expired.</returns>
        bool Update(float deltaTime);
    }

    /// <summary>
    /// Anything that can be targetable by IGuidedProjectile.
    /// </summary>
    public interface IGuidedProjectileTargetable
    {
        /// <summary>
        /// Gets where the guided projectile should go.
        /// </summary>
        Vector3 Position { get; }
    }
}
