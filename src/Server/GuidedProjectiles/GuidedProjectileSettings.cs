/*
 * Projectile settings: the mesh type, a speed that defaults to 1, and client rendering, which is
 * off by default. IsValid requires a nonzero mesh type.
 */
using Server.MeshedObjects;

namespace Server.GuidedProjectiles
{
    public class GuidedProjectileSettings
    {
        public MeshedObjectType ObjectType;
        public float speed = 1f;
        public bool clientRendering = false;

        public GuidedProjectileSettings()
        {

        }

        public bool IsValid
        {
            get
            {
                return this.ObjectType.type != 0;
            }
        }
    }
}
