/*
 * Keeps live selections grouped by SelectionType so they can all be repositioned when the world
 * origin shifts and all destroyed together on Clear.
 */
using System.Collections.Generic;
using static ModLoader;

namespace Welremex.Selecting
{
    [ModManager]
    public static class SelectionTracker
    {
        private static Dictionary<SelectionType, List<Selection>> collection = new Dictionary<SelectionType, List<Selection>>();

        /// <summary>
        /// Each selection recomputes its own position; the shift amount itself is not passed on.
        /// </summary>
        [ModCallback(EModCallbackType.OnOriginShift, "welremex.client.selectionoriginshift")]
        static void OnOriginShift(Vector3Int shift)
        {
            foreach(KeyValuePair<SelectionType, List<Selection>> k in collection)
            {
                k.Value.ForEach((Selection s) => { s.UpdatePosition(); });
            }
        }

        /// <summary>
        /// Calls OnDestroy on each stored selection, then replaces the whole map, including any
        /// empty lists, so every type starts fresh.
        /// </summary>
        public static void Clear()
        {
            foreach(KeyValuePair<SelectionType, List<Selection>> k1 in collection)
            {
                k1.Value.ForEach((Selection obj) => { obj.OnDestroy(); });
            }
            collection = new Dictionary<SelectionType, List<Selection>>();
        }

        /// <summary>
        /// Creates a type's list on first use. Duplicates are not checked, so adding one selection
        /// twice makes it receive each origin update and OnDestroy twice.
        /// </summary>
        public static void Add(SelectionType type, Selection selection)
        {
            List<Selection> list;
            if(!collection.TryGetValue(type, out list))
            {
                list = new List<Selection>(3);
                collection[type] = list;
            }
            list.Add(selection);
        }

        /// <summary>
        /// Unknown types are ignored, List.Remove takes out only the first matching entry, and a
        /// list emptied this way stays in the map.
        /// </summary>
        public static void Remove(SelectionType type, Selection selection)
        {
            List<Selection> list;
            if(collection.TryGetValue(type, out list))
            {
                list.Remove(selection);
            }
        }
    }
}
