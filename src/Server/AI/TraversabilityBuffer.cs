/*
 * Caches per-block flags for one chunk plus a one-block border around it. bufferMain holds the
 * chunk, indexed x·LENGTH·HEIGHT + y·LENGTH + z, and six slices hold the layer just outside each
 * face. TryGetCached maps a coordinate to the right array or reports a miss, TryIsSolid answers
 * from the cache where it can and from World otherwise, and GetTraversability combines those
 * answers to classify how a block can be entered.
 */
using Welremex;
using System;

namespace Server.AI
{
    public struct TraversabilityBuffer
    {
        /// <summary>
        /// Allocates every array; a default-constructed struct would have null arrays and a null
        /// mainChunk, which TryIsSolid needs for misses.
        /// </summary>
        public static TraversabilityBuffer New()
        {
            return new TraversabilityBuffer
            {
                bufferMain = new EFlags[Chunk.BLOCKSPERCHUNK],
                sliceYUp = new EFlags[Chunk.LENGTH * Chunk.LENGTH],
                sliceYDown = new EFlags[Chunk.LENGTH * Chunk.LENGTH],
                sliceXUp = new EFlags[Chunk.LENGTH * Chunk.LENGTH],
                sliceXDown = new EFlags[Chunk.LENGTH * Chunk.LENGTH],
                sliceZUp = new EFlags[Chunk.LENGTH * Chunk.LENGTH],
                sliceZDown = new EFlags[Chunk.LENGTH * Chunk.LENGTH]
            };
        }

        public EFlags[] bufferMain;

        public EFlags[] sliceYUp;
        public EFlags[] sliceYDown;

        public EFlags[] sliceXUp;
        public EFlags[] sliceXDown;

        public EFlags[] sliceZUp;
        public EFlags[] sliceZDown;

        [Flags]
        public enum EFlags : byte
        {
            None = 0,
            IsSolid = 1,
            IsTraversable = 2,
            IsProcessed = 4,
            FitsPlayer = 8,
        }

        public Chunk mainChunk;

        /// <summary>
        /// Reaches only the main buffer and the two y slices; x or z outside 0..LENGTH-1 is not
        /// redirected to the x or z slices as in Set and TryGetCached.
        /// </summary>
        public EFlags this[int x, int y, int z]
        {
            get
            {
                if (y == -1)
                    return sliceYDown[x * Chunk.LENGTH + z];
                else if (y == Chunk.HEIGHT)
                    return sliceYUp[x * Chunk.LENGTH + z];
                else
                    return bufferMain[x * Chunk.LENGTH * Chunk.HEIGHT + y * Chunk.LENGTH + z];
            }
            set
            {
                if (y == -1)
                    sliceYDown[x * Chunk.LENGTH + z] = value;
                else if (y == Chunk.HEIGHT)
                    sliceYUp[x * Chunk.LENGTH + z] = value;
                else
                    bufferMain[x * Chunk.LENGTH * Chunk.HEIGHT + y * Chunk.LENGTH + z] = value;
            }
        }

        /// <summary>
        /// Checks y = -1 and y = HEIGHT first, then x, then z, and only then the main buffer, so a
        /// point outside on two axes (such as x = -1, y = -1) fails the slice's range test and
        /// returns false, leaving the caller to ask World. Example: (-1, 5, 3) reads
        /// sliceXDown[5·LENGTH + 3].
        /// </summary>
        public bool TryGetCached(int x, int y, int z, out EFlags setting)
        {
            setting = EFlags.None;

            if (y == -1)
            {
                if (x >= 0 && x < Chunk.LENGTH && z >= 0 && z < Chunk.LENGTH)
                {
                    setting = sliceYDown[x * Chunk.LENGTH + z];
                    return true;
                }
                else
                    return false;
            }
            else if (y == Chunk.HEIGHT)
            {
                if (x >= 0 && x < Chunk.LENGTH && z >= 0 && z < Chunk.LENGTH)
                {
                    setting = sliceYUp[x * Chunk.LENGTH + z];
                    return true;
                }
                else
                    return false;
            }
            if (x == -1)
            {
                if (y >= 0 && y < Chunk.HEIGHT && z >= 0 && z < Chunk.LENGTH)
                {
                    setting = sliceXDown[y * Chunk.LENGTH + z];
                    return true;
                }
                else
                    return false;
            }
            else if (x == Chunk.LENGTH)
            {
                if (y >= 0 && y < Chunk.HEIGHT && z >= 0 && z < Chunk.LENGTH)
                {
                    setting = sliceXUp[y * Chunk.LENGTH + z];
                    return true;
                }
                else
                    return false;
            }

            if (z == -1)
            {
                if (x >= 0 && x < Chunk.LENGTH && y >= 0 && y < Chunk.HEIGHT)
                {
                    setting = sliceZDown[x * Chunk.LENGTH + y];
                    return true;
                }
                else
                    return false;
            }
            else if (z == Chunk.LENGTH)
            {
                if (x >= 0 && x < Chunk.LENGTH && y >= 0 && y < Chunk.HEIGHT)
                {
                    setting = sliceZUp[x * Chunk.LENGTH + y];
                    return true;
                }
                else
                    return false;
            }

            if (x >= 0 && y >= 0 && z >= 0 && x < Chunk.LENGTH && y < Chunk.HEIGHT && z < Chunk.LENGTH)
            {
                setting = bufferMain[x * Chunk.LENGTH * Chunk.HEIGHT + y * Chunk.LENGTH + z];
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Uses the same slice order as TryGetCached but without range checks, so callers must pass
        /// a coordinate inside the chunk or one block outside it on a single axis.
        /// </summary>
        public void Set(int x, int y, int z, EFlags setting)
        {
            if (y == -1)
                sliceYDown[x * Chunk.LENGTH + z] = setting;
            else if (y == Chunk.HEIGHT)
                sliceYUp[x * Chunk.LENGTH + z] = setting;
            else if (x == -1)
                sliceXDown[y * Chunk.LENGTH + z] = setting;
            else if (x == Chunk.LENGTH)
                sliceXUp[y * Chunk.LENGTH + z] = setting;
            else if (z == -1)
                sliceZDown[x * Chunk.LENGTH + y] = setting;
            else if (z == Chunk.LENGTH)
                sliceZUp[x * Chunk.LENGTH + y] = setting;
            else
                bufferMain[x * Chunk.LENGTH * Chunk.HEIGHT + y * Chunk.LENGTH + z] = setting;
        }

        public bool TryIsSolid(int x, int y, int z, out bool isSolid)
        {
            EFlags flag;
            if (TryGetCached(x, y, z, out flag))
            {
                isSolid = (flag & EFlags.IsSolid) != 0;
                return true;
            }

            // A miss is converted from chunk-local to world coordinates using mainChunk's
            // position, and the result is whatever World reports, including failure.
            return World.TryIsSolid(new Vector3Byte(x, y, z).ToWorld(mainChunk.Position), out isSolid);
        }

        /// <summary>
        /// Up when node is solid with two free blocks above it; Straight when node and the block
        /// above are free and the block below is solid; Down when node, the block above and the
        /// block below are free and the one below that is solid; None otherwise, including whenever
        /// a needed lookup fails. Example: node air, y−1 air, y−2 solid gives Down.
        /// </summary>
        public Traversability GetTraversability(Vector3Byte node)
        {
            bool nodeIsSolid, belowIsSolid, aboveIsSolid, above2IsSolid, bottomChunk;
            bool aboveWorks = TryIsSolid(node.x, node.y + 1, node.z, out aboveIsSolid);
            bool nodeWorks = TryIsSolid(node.x, node.y, node.z, out nodeIsSolid);
            bool aboveWorks2 = TryIsSolid(node.x, node.y + 2, node.z, out above2IsSolid);

            // The block above must be known and free in every case; the block two above is
            // required only when node itself is solid.
            if (!nodeWorks || !aboveWorks || aboveIsSolid || nodeIsSolid && !aboveWorks2)
                return Traversability.None;

            if (nodeIsSolid)
            {
                if (!above2IsSolid)
                    return Traversability.Up;
                else
                    return Traversability.None;
            }
            else
            {
                // In the bottom chunk, y 0 has nothing below it and y 1 has no room for a
                // two-block drop, so both return None before querying below.
                bottomChunk = mainChunk.Position.y == 0 && node.y == 0;
                if (bottomChunk)
                    return Traversability.None;

                bool belowWorks = TryIsSolid(node.x, node.y - 1, node.z, out belowIsSolid);

                if (!belowWorks)
                    return Traversability.None;

                if (belowIsSolid)
                    return Traversability.Straight;
                else
                {
                    bottomChunk = mainChunk.Position.y == 0 && node.y <= 1;
                    if (bottomChunk)
                        return Traversability.None;

                    bool below2Works = TryIsSolid(node.x, node.y - 2, node.z, out belowIsSolid);
                    if (!below2Works)
                        return Traversability.None;

                    if (belowIsSolid)
                        return Traversability.Down;
                    else
                        return Traversability.None;
                }
            }
        }
    }
}
