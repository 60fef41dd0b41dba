/*
 * Describes one meshed object type: a lookup key, a mesh path, a texture mapping, the number
 * assigned at registration, and the radius for sending updates.
 */
using Welremex;

namespace Server.MeshedObjects
{
    public class MeshedObjectTypeSettings
    {
        public string key;
        public string meshPath;
        public string textureMapping;
        public MeshedObjectType associatedType;
        /// <summary>
        /// Players within this radius of the object get its movement updates. The default is 100.
        /// </summary>
        public int sendUpdateRadius = 100; 

        public MeshedObjectTypeSettings(string key, string meshPath, string textureMapping)
        {
            this.key = key;
            this.meshPath = meshPath;
            this.textureMapping = textureMapping;
        }

        /// <summary>
        /// Writes number, mesh path and texture mapping in that order. The key is not written.
        /// </summary>
        public void WriteTo(ByteBuilder b)
        {
            b.Write(associatedType.type);
            b.Write(meshPath);
            b.Write(textureMapping);
        }
    }
}
