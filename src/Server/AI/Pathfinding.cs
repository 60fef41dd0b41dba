using System;
using System.Runtime.CompilerServices;
using System.Linq;

using Welremex;
using Welremex.Threading;
using Welremex.Collections;
using static Welremex.Math;
using Welremex.Helpers;

namespace Server.AI
{
    public enum Traversability : byte
    {
        None,

        Up,
        Straight,
        Down
    }

    public enum EPathFindingResult : byte
    {
        /// <summary>
        /// We didn't get a result
        /// </summary>
        None,

        /// <summary>
        /// We successfully got a result
        /// </summary>
        Success,

        /// <summary>
        /// Start and/or goal are not loaded
        /// </summary>
        NotLoaded,

        /// <summary>
        /// There is no valid path from start to goal
        /// </summary>
        Fail,

        /// <summary>
        /// Chunk are dirty
        /// </summary>
        DirtyChunks,

        /// <summary>
        /// Goal is out of range
        /// </summary>
        OutOfRange
    }

    /// <summary>
    /// These are bit flags, so a result can combine several values, such as PathThroughNull
    /// together with PartialSuccessGoalNotFound.
    /// </summary>
    [Flags]
    public enum EPrecisePathFindingResult
    {
        None                        = 0,

        Success                     = 1,
        PathThroughNull             = 2,
        PartialSuccessGoalNotFound  = 4,
        Disaster                    = 8,
        PathUnloaded                = 16
    }
}
