using System;
using System.Linq;
using System.Data.Odbc;
using System.Collections.Concurrent;
using System.Collections.Generic;

using ZoneServer;
using ZoneServer.Engines;

using REDLib;
using REDLib.GameObjects;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Items;
using REDLib.GameObjects.Mobs;
using REDLib.Collections;
using REDLib.Mathematics;
using REDLib.Networking;
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.BriefInfo;
using REDLib.Networking.Messages.Structures.Guild;
using REDLib.Networking.Messages.Structures.Item;
using REDLib.Networking.Messages.Structures.Mover;
using REDLib.Platform;
using REDLib.World;

namespace ZoneServer.Services
{
    static class DropService
    {
        #region Methods

        /// <summary>
        /// Only the characters in canLoot get the NEW_ITEM message and are recorded in CanLoot. An
        /// empty canLoot leaves an empty loot list.
        /// </summary>
        internal static void Drop(GameObject obj, DropItem item, MapInstance map, double x, double y, params Character[] canLoot)
        {
            // The drop starts at the given coordinates with direction 180.
            var dropPosition = new Position(map, x, y, 180.0); // Always drop in front of the dropper

            // Collission detection for drops. 
            while (DropEngine.Drops.Filter((DropItem d) =>
            {
                // The loop repeats while any tracked drop is within 25 units. Each new spot is
                // checked again against every drop before the loop ends.
                return d.Position.DistanceTo(dropPosition) <= 25.0; // Should always be 25.0 since 99% of characters are using 25.0 in setscale
            }).Count > 0)
            {
                // Find nearby positions thats free of drops
                var potentialPositions = dropPosition.GetPositionsInRadius(1000, 50);

                // Order by who's closest to where we dropped
                potentialPositions.Sort((P1, P2) =>
                {
                    // The candidates are sorted by distance from the spot being replaced, so the
                    // nearest one is taken. Each pass then searches around that new spot.
                    return P1.DistanceTo(dropPosition).CompareTo(P2.DistanceTo(dropPosition));
                });

                // Set drop position to first available position + garbage collect
                dropPosition = potentialPositions[0];
                potentialPositions.Clear();
                potentialPositions = null;
            }

            // Set item drop details
            item.DroppedBy = obj;
            // DropTime is taken in milliseconds from Time.Milliseconds().
            item.DropTime = Time.Milliseconds();

            // Set drop position and insert drop into map
            item.Position = dropPosition;
            // The map comes from the final position, which was built from the map argument.
            item.Position.Map.ActiveObjects.Add(item);

            // Allocate a handle for the drop.
            item.Handle = GameObjectAllocator.Allocate(GameObjectType.Item);
            // CanLoot holds character numbers, not character objects.
            item.CanLoot = new FastList<int>(canLoot.Select(c => c.CharNo));

            // Send the drop to the looters and let everyone within seeing range see it shine
            new PROTO_NC_BRIEFINFO_DROPEDITEM_CMD(item, DropState.NEW_ITEM).Send(canLoot);
            // The START_SHINE message is broadcast around the item, with the looters passed in so
            // the call can tell them apart.
            new PROTO_NC_BRIEFINFO_DROPEDITEM_CMD(item, DropState.START_SHINE).CBroadcast(item, canLoot);

            // Add the drop to the drop engine
            DropEngine.Drops.Add(item);

            // Add drop to game-log
            if (item.DroppedBy is Character)
            {
                var c = item.DroppedBy as Character;
                // Only drops by a Character are written to the game log. Mob drops reach this
                // point with a non-character DroppedBy and are not logged.
                new PROTO_NC_LOG_GAME_DATA_TYPE_5(GameLogType.GAME_LOG_TYPE_ITEM_DROP, c.CharNo, item.ItemInstance.Item.ID, 0).SendLocal(Program.ServerInstance.GameLogServer);
            }
        }

        /// <summary>
        /// Order matters: the logout message is sent while the item is still on the map, and the
        /// handle is freed last, after the item has left the map. DropEngine.Drops is not changed
        /// here.
        /// </summary>
        internal static void RemoveFromMap(DropItem item)
        {
            // Broadcast remove map object to players
            new PROTO_NC_MAP_LOGOUT_CMD(item).Broadcast(item.Position.Map);

            item.Position.Map.ActiveObjects.Remove(item);
            GameObjectAllocator.Free(item.Type, item.Handle);
        }

        /// <summary>
        /// Rebuilds ItemsToDrop from scratch. Each table entry is rolled on its own, with its rate
        /// scaled by dropRate. For example, 0.05 × 2.0 = 0.1 is passed to Mathd.Odds.
        /// </summary>
        internal static void Refresh(MobInstance mob, double dropRate = 1.0)
        {
            mob.ItemsToDrop = new FastList<ItemInstance>();

            // Walks the table from the last entry down, so ItemsToDrop is in reverse table order.
            for (int i = (mob.Mob.ItemDropTable.DropItems.GetUpperBound()); i >= 0; i--)
            {
                // Grab the drop table, check odds
                var drop = mob.Mob.ItemDropTable.DropItems[i];

                // The odds are rolled before the empty-group check. A successful roll on a group
                // with no items adds nothing.
                if (Mathd.Odds(drop.DropRate * dropRate) && drop.DropGroup.Items.Count > 0)
                {
                    var itemToDrop = drop.DropGroup.Items.Shuffle()[0];
                    // Random.Next has an exclusive upper bound, so the +1 makes MaxQtty reachable.
                    // Min 1 and max 3 give 1, 2 or 3. The byte cast wraps values above 255.
                    var qty = (byte)Mathd.Rnd.Next(drop.DropGroup.MinQtty, drop.DropGroup.MaxQtty + 1);

                    // The new instance is made from the picked item and tagged with the mob's
                    // index name.
                    var newItem = ItemService.Instantiate(itemToDrop, true, true, mob.Mob.IndxName);

                    newItem.Owner = mob;
                    newItem.Lot = qty;

                    mob.ItemsToDrop.Add(newItem);
                }
            }
        }

        #endregion
    }
}
