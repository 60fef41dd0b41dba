/*
 * Wraps a mesh type's ushort index and compares only that index. Settings looks the index up in
 * the MeshTypeSettings table on every access, which throws KeyNotFoundException for an
 * unregistered index.
 */
using System;

namespace Client.ControlledMeshes
{
    public struct MeshType: IEquatable<MeshType>
    {
        public ushort index;

        public MeshType(ushort index)
        {
            this.index = index;
        }

        public MeshTypeSettings Settings
        {
            get
            {
                return MeshTypeSettings.GetSettings(this);
            }
        }

        public bool Equals(MeshType other)
        {
            return index == other.index;
        }
    }
}
