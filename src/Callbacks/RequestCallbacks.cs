using REDLib.GameObjects.Items;
using REDLib.GameObjects.NPC;
using REDLib.Networking.Messages.Structures.Item;
using REDLib.Networking.Messages.Structures.Menu;
using REDLib.World;
using ZoneServer.Services;

namespace ZoneServer.Callbacks
{
    /// <summary>The answers to server menus: RequestService calls the method a Request names with the reply chosen.
    /// The arguments of an item's drop (ItemLogic.Drop) are the item, the map and the place.</summary>
    public static class RequestCallbacks
    {
        /// <summary>A gate's question: the yes takes its owner to the gate's map (the request's argument), at the gate's place there.</summary>
        public static void Link(Request request, string reply)
        {
            // Only a Yes travels; another reply, a target that is no NPC, or an NPC without a gate
            // leaves the owner where they are.
            if (reply == Program.Script["Yes"] && request.Target is NPCInstance npc && npc.Gate != null)
                LinkService.LinkTo(request.Owner, (string)request.Argument, npc.Gate.Position.X, npc.Gate.Position.Y, npc.Gate.Position.D);
        }

        /// <summary>OK drops the item: it leaves the inventory and lies on the map, where others see it.</summary>
        public static void DropItem(Request request, string reply)
        {
            var item = TakeOut(request, reply);
            if (item == null)
            {
                return;
            }

            // Index 0 holds the item, 1 the map, 2 and 3 the x and y of the place.
            var argument = (object[])request.Argument;
            DropService.Drop(request.Owner, new DropItem(item), (MapInstance)argument[1], (int)argument[2], (int)argument[3], request.Owner);
        }

        /// <summary>OK on an item that may not be dropped breaks it: it leaves the inventory for good.</summary>
        public static void DeleteItem00(Request request, string reply) => TakeOut(request, reply);

        /// <summary>
        /// Returns null and does nothing unless the reply is OK and the item still sits in its
        /// inventory, since it may have left it after the menu was shown.
        /// </summary>
        private static ItemInstance TakeOut(Request request, string reply)
        {
            var item = (ItemInstance)((object[])request.Argument)[0];
            if (reply != Program.Script["ButtonOK"] || item.Inventory == null || !item.Inventory.Items.Contains(item))
            {
                return null;
            }

            // Cell and state are read before Delete so the cell-change message can name the cell
            // the item left.
            byte cell = item.InventoryNo;
            var state = item.GetState();
            ItemService.Delete(item);
            new PROTO_NC_ITEM_CELLCHANGE_CMD(cell, state, cell, state, null).Send(request.Owner);
            new PROTO_NC_ITEM_DROP_ACK(ItemDropErrorCode.Ok).Send(request.Owner);
            return item;
        }
    }
}
