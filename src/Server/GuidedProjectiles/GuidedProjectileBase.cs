/*
 * Moves a projectile in a straight line toward a target that may be moving. Each Update steps it
 * closer and, when client rendering is on, sends the step to nearby players. When it arrives, the
 * OnHit hook runs. Each instance gets its own projectile ID and its own meshed object ID.
 */
using UnityEngine;
using Server.MeshedObjects;

namespace Server.GuidedProjectiles
{
    public class GuidedProjectileBase : IGuidedProjectile
    {
        private GuidedProjectileID id;
        private ClientMeshedObject meshedObject;
        private GuidedProjectileSettings settings;
        private IGuidedProjectileTargetable target;
        private Vector3 position;

        public GuidedProjectileBase(Vector3 position, GuidedProjectileSettings settings, IGuidedProjectileTargetable target)
        {
            this.settings = settings;
            this.position = position;
            this.meshedObject = new ClientMeshedObject(settings.ObjectType);
            this.target = target;

            this.id = GuidedProjectileID.GetNew();
        }

        public IGuidedProjectileTargetable Target
        {
            get { return this.target; }
        }

        public GuidedProjectileID ID
        {
            get { return this.id; }
        }

        public Vector3 Position
        {
            get { return this.position; }
        }

        /// <summary>
        /// The step is at most speed × deltaTime. With speed 1 and deltaTime 0.5, it moves 0.5
        /// units toward where the target is now.
        /// </summary>
        public virtual bool Update(float deltaTime)
        {
            Vector3 targetPosition = target.Position;
            Vector3 upTo = Vector3.MoveTowards(position, targetPosition, deltaTime * settings.speed);
            // MoveTowards returns the target exactly once the gap is within one step, so this
            // equality test detects arrival.
            if (upTo == targetPosition)
            {
                OnHit();
                return false;//current hit and done;
            }

            // The move is sent from the old position before position is updated.
            if (settings.clientRendering)
                meshedObject.SendMoveToInterpolatedAutoDirection(position, upTo, deltaTime, null);
            position = upTo;
            return true;//all good keep going
        }

        /// <summary>
        /// Does nothing by default. Subclasses override it to act on impact.
        /// </summary>
        public virtual void OnHit()
        {

        }
    }
}
