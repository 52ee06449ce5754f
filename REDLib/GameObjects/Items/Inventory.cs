/*
 * Keeps one box's items in a list, with the box size taken from its type plus the extension pages
 * bought for it. An item's cell is its own InventoryNo, not its position in the list. The
 * free-cell search, the empty count and stacking skip items whose cell lies at or beyond Capacity.
 * The stacking AddItem first checks that the lot fits, then fills partial stacks in cell order and
 * puts the rest in the lowest free cells. AutoArrange renumbers every item from cell 0 and can
 * send the owner a cell change for each cell whose occupant changed. Each method that touches the
 * list locks it, except EmptyCellCountUnlocked, which is only called under that lock.
 */
using System;
using REDLib.Collections;
using REDLib.GameObjects.Characters;
using REDLib.Networking.Messages.Structures.Item;

namespace REDLib.GameObjects.Items
{
    /// <summary>One inventory box of a character: its items by cell, free cells, stacking, and sorting.</summary>
    public class Inventory
    {
        /// <summary>
        /// Type fixes the base size and page size for the life of the box. When Owner is null,
        /// AddItem leaves item owners untouched and AutoArrange sends nothing.
        /// </summary>
        public Inventory(InventoryType type, Character owner)
        {
            Type = type;
            Owner = owner;
        }

        public InventoryType Type { get; }
        public Character Owner { get; set; }
        /// <summary>
        /// List order means nothing here; each item's InventoryNo gives its cell, and every
        /// cell-based step reads that number.
        /// </summary>
        public FastList<ItemInstance> Items { get; } = new FastList<ItemInstance>();

        /// <summary>Extension pages bought for this box (each adds one page of cells).</summary>
        public byte ExtraBoxCount { get; set; }

        /// <summary>Number of cells the box has without extension pages.</summary>
        public int GetBaseMaxCell()
        {
            // Example: a RewardBag starts with 96 cells, and a type not listed here, such as
            // MiniHouse, gets 24.
            switch (Type)
            {
                case InventoryType.Equip: return 30;
                case InventoryType.ItemBag: return 48;
                case InventoryType.Storage: return 36;
                case InventoryType.GuildStorage: return 36;
                case InventoryType.RewardBag: return 96;
                case InventoryType.Trading: return 12;
                default: return 24;
            }
        }

        /// <summary>Number of cells one page (and one extension) of this box holds.</summary>
        public int GetPageSize()
        {
            // Equip returns 0, so bought pages never grow the equipment box; RewardBag and the
            // other unlisted types add 24 cells per page.
            switch (Type)
            {
                case InventoryType.Equip: return 0;
                case InventoryType.Storage:
                case InventoryType.GuildStorage: return 36;
                case InventoryType.Trading: return 12;
                default: return 24;
            }
        }

        /// <summary>All cells usable now (never more than a cell number can address).</summary>
        public int Capacity => Math.Min(256, GetBaseMaxCell() + ExtraBoxCount * GetPageSize());

        /// <summary>
        /// Counts only items in cells below Capacity, so items left beyond a smaller box use up no
        /// cells; Max keeps the result from going below 0. Example: a 48-cell bag with items in
        /// cells 0 to 2 and one in cell 60 gives 45.
        /// </summary>
        public int EmptyCellCount
        {
            get
            {
                lock (Items)
                    return Math.Max(0, Capacity - Items.FindAll(i => i.InventoryNo < Capacity).Count);
            }
        }

        /// <summary>
        /// TryGetItem treats a null result as an empty cell.
        /// </summary>
        public ItemInstance GetItem(byte slot)
        {
            lock (Items)
                return Items.Find(i => i.InventoryNo == slot);
        }

        public bool TryGetItem(byte slot, out ItemInstance item)
        {
            item = GetItem(slot);
            return item != null;
        }

        /// <summary>
        /// Matches by item ID in any cell, including cells at or beyond Capacity.
        /// </summary>
        public bool HasItem(ushort itemID)
        {
            lock (Items)
                return Items.Exists(i => i.Item.ID == itemID);
        }

        /// <summary>The lowest empty cell.</summary>
        public bool GetFreeSlot(out byte slot)
        {
            // Example: items in cells 0, 1 and 3 of a 48-cell bag give slot 2. Items in cells at
            // or beyond Capacity are skipped, so they never block a slot.
            lock (Items)
            {
                var used = new bool[Capacity];
                foreach (var i in Items)
                {
                    if (i.InventoryNo < used.Length)
                        used[i.InventoryNo] = true;
                }

                for (int cell = 0; cell < used.Length; cell++)
                {
                    if (!used[cell])
                    {
                        slot = (byte)cell;
                        return true;
                    }
                }
            }

            // Cell 0 is also a real cell, so callers must check the return value before using
            // slot.
            slot = 0;
            return false;
        }

        /// <summary>Puts an item into the box at the cell it already names.</summary>
        public void AddItem(ItemInstance item)
        {
            // The Contains check keeps a second call from adding a duplicate entry. The item keeps
            // its existing InventoryNo, so callers must set it to a free cell first.
            lock (Items)
            {
                if (!Items.Contains(item))
                    Items.Add(item);
            }

            item.Inventory = this;
        }

        /// <summary>
        /// Adds lot pieces of an item: first onto stacks of the same item (up to its max lot), then into free cells
        /// (the given instance takes the first, copies the rest). Nothing changes unless all of it fits.
        /// modified lists every item whose cell changed. An instance wholly merged into stacks is left with lot 0.
        /// </summary>
        public bool AddItem(ItemInstance item, int lot, out FastList<ItemInstance> modified)
        {
            // modified is created before any early return, so callers always get a list, which is
            // empty on refusal.
            modified = new FastList<ItemInstance>();
            if (item?.Item == null || lot <= 0)
                return false;

            // A MaxLot of 0 is treated as 1, which turns stacking off and gives each piece its own
            // cell.
            int maxLot = Math.Max((byte)1, item.Item.MaxLot);

            lock (Items)
            {
                // Only partial stacks of the same item in cells below Capacity qualify. The given
                // instance is excluded so it never merges into itself.
                var stacks = maxLot > 1
                    ? Items.FindAll(i => i != item && i.Item.ID == item.Item.ID && i.Lot < maxLot && i.InventoryNo < Capacity)
                    : new System.Collections.Generic.List<ItemInstance>();
                // Filling in cell order tops up the lower cells first.
                stacks.Sort((a, b) => a.InventoryNo.CompareTo(b.InventoryNo));

                int stackRoom = 0;
                foreach (var s in stacks)
                    stackRoom += maxLot - s.Lot;

                // Worked example: MaxLot 20 and stacks holding 15 and 18 give room 5 + 2 = 7.
                // Adding 30 leaves 23 pieces for new cells, and the ceiling division (23 + 19) /
                // 20 gives 2 cells.
                int cellsNeeded = Math.Max(0, lot - stackRoom);
                cellsNeeded = (cellsNeeded + maxLot - 1) / maxLot;
                // Refusing here, before any lot changes, keeps a failed add from leaving stacks
                // half filled. The unlocked count is used because the lock is already held.
                if (cellsNeeded > EmptyCellCountUnlocked())
                    return false;

                int remaining = lot;
                // Continuing the example: both stacks reach 20, remaining drops to 23, and both
                // stacks go into modified.
                foreach (var s in stacks)
                {
                    if (remaining <= 0)
                        break;

                    int add = Math.Min(remaining, maxLot - s.Lot);
                    s.Lot = (byte)(s.Lot + add);
                    remaining -= add;
                    modified.Add(s);
                }

                bool first = true;
                // Continuing: the given instance takes the lowest free cell with lot 20, and a
                // copy takes the next free cell with lot 3.
                while (remaining > 0)
                {
                    // The count checked above leaves a free cell for each new stack, and each
                    // placed item is added to Items before the next search, so the return value is
                    // not needed here.
                    GetFreeSlot(out byte cell);
                    var placed = first ? item : item.Duplicate();
                    // Copies get Key 0, so only the given instance keeps its key.
                    if (!first)
                        placed.Key = 0;

                    // Each new stack takes at most MaxLot, which is a byte, so this cast cannot
                    // overflow.
                    placed.Lot = (byte)Math.Min(remaining, maxLot);
                    placed.Inventory = this;
                    placed.InventoryNo = cell;
                    if (Owner != null)
                        placed.Owner = Owner;

                    Items.Add(placed);
                    modified.Add(placed);
                    remaining -= placed.Lot;
                    first = false;
                }

                // If first is still true, every piece went onto existing stacks and the instance
                // got no cell.
                if (first)
                    item.Lot = 0;
            }

            return true;
        }

        /// <summary>
        /// Removes only the list entry; the item's Inventory and InventoryNo keep their old values.
        /// </summary>
        public bool RemoveItem(ItemInstance item)
        {
            lock (Items)
                return Items.Remove(item);
        }

        /// <summary>
        /// Sorts the box by the item sort order (then item and lot) and renumbers the cells from 0.
        /// notifyCellChange gets every item that moved; with notify the owner is sent each changed cell.
        /// </summary>
        public bool AutoArrange(FastList<string> itemSort, out string errorNotify, out FastList<ItemInstance> notifyCellChange, bool notify)
        {
            // errorNotify stays "none" unless the box holds more items than it has cells.
            notifyCellChange = new FastList<ItemInstance>();
            errorNotify = "none";

            lock (Items)
            {
                // An empty box returns false, with notifyCellChange left empty.
                if (Items.Count == 0)
                    return false;

                // Renumbering more items than there are cells would leave some items without a
                // cell, so the box is left as it is.
                if (Items.Count > Capacity)
                {
                    errorNotify = string.Format("{0} items do not fit the {1} cells of {2}", Items.Count, Capacity, Type);
                    return false;
                }

                // oldCells keeps each item's cell from before renumbering, for the comparer's last
                // tie-break and to find which items moved. before and after map all 256 byte cells
                // to their occupants so the notify loop can compare them cell by cell.
                var oldCells = new FastDictionary<ItemInstance, byte>();
                var before = new ItemInstance[256];
                foreach (var i in Items)
                {
                    oldCells.Add(i, i.InventoryNo);
                    before[i.InventoryNo] = i;
                }

                var sorted = new FastList<ItemInstance>(Items);
                // Order: sort-list rank first, with unlisted items last, then item ID ascending,
                // then the larger lot, then the old cell, so equal items keep their order.
                // Example: two stacks of one item with lots 5 and 20 put the 20 first.
                sorted.Sort((a, b) =>
                {
                    int c = SortRank(itemSort, a).CompareTo(SortRank(itemSort, b));
                    if (c == 0)
                        c = a.Item.ID.CompareTo(b.Item.ID);
                    if (c == 0)
                        c = b.Lot.CompareTo(a.Lot);
                    return c == 0 ? oldCells[a].CompareTo(oldCells[b]) : c;
                });

                var after = new ItemInstance[256];
                // Cells become 0 to Count − 1 with no gaps. Count is at most Capacity, which is at
                // most 256, so the byte cast holds.
                for (int cell = 0; cell < sorted.Count; cell++)
                {
                    var i = sorted[cell];
                    i.InventoryNo = (byte)cell;
                    after[cell] = i;
                    if (oldCells[i] != cell)
                        notifyCellChange.Add(i);
                }

                if (notify && Owner != null)
                {
                    // Every cell whose occupant changed gets a message, including a now-empty
                    // cell, where after[cell] is null. Example: two items in cells 2 and 5 sorted
                    // into cells 0 and 1 give four messages, for cells 0, 1, 2 and 5.
                    for (int cell = 0; cell < 256; cell++)
                    {
                        if (before[cell] == after[cell])
                            continue;

                        // This is the same state GetState gives for items in this box. Each
                        // message names the same cell as both source and target.
                        var state = (ItemState)((byte)Type << 2);
                        new PROTO_NC_ITEM_CELLCHANGE_CMD((byte)cell, state, (byte)cell, state, after[cell]).Send(Owner);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Same count as EmptyCellCount without taking the lock; call it only while holding the
        /// lock on Items.
        /// </summary>
        private int EmptyCellCountUnlocked() => Math.Max(0, Capacity - Items.FindAll(i => i.InventoryNo < Capacity).Count);

        /// <summary>
        /// Returns the position of the item's sort index in itemSort. It returns int.MaxValue when
        /// the list or the index is null or the index is not found, so such items sort after all
        /// listed ones.
        /// </summary>
        private static int SortRank(FastList<string> itemSort, ItemInstance item)
        {
            int rank = itemSort == null || item.Item.ItemSortIndex == null ? -1 : itemSort.IndexOf(item.Item.ItemSortIndex);
            return rank < 0 ? int.MaxValue : rank;
        }
    }
}
