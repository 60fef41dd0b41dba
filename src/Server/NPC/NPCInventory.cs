/*
 * Holds what an NPC carries as one entry per item type. Add merges an amount into the entry
 * already held for its type, and Contains checks a list of required amounts against those totals.
 * Dump hands every entry to a Stockpile and then empties the list.
 */
using System.Collections.Generic;

namespace NPC
{
    /// <summary>
    /// What an NPC carries; it is emptied into the stockpile when the NPC reaches it.
    /// </summary>
    public class NPCInventory
    {
        readonly List<InventoryItem> items = new List<InventoryItem>();

        public void Add(InventoryItem item)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].Type == item.Type)
                {
                    // The entry is replaced by a new one with the summed amount, so each type
                    // keeps a single entry; e.g. 3 of a type and then 2 more leaves one entry of
                    // 5.
                    items[i] = new InventoryItem(item.Type, items[i].Amount + item.Amount);
                    return;
                }
            }
            items.Add(item);
        }

        int AmountContained(ushort type)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].Type == type)
                {
                    return items[i].Amount;
                }
            }
            // A type not carried counts as 0, so any positive required amount of it makes Contains
            // false.
            return 0;
        }

        public bool Contains(List<InventoryItem> required)
        {
            // An empty required list gives true. Repeated entries of one type are each checked
            // alone against the total, not summed.
            for (int i = 0; i < required.Count; i++)
            {
                if (AmountContained(required[i].Type) < required[i].Amount)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Moves everything into the stockpile.
        /// </summary>
        public void Dump(Stockpile stockpile)
        {
            for (int i = 0; i < items.Count; i++)
            {
                stockpile.Add(items[i].Type, items[i].Amount);
            }
            // The list is cleared only after every entry has been handed to the stockpile.
            items.Clear();
        }
    }
}
