/*
 * Ages items lying on the ground, measuring each drop from its DropTime against the item's
 * VanishTime and LootTime. Past VanishTime, the drop is removed from Drops, from the map and from
 * CardService.Cards. Otherwise, once past LootTime, it is marked lootable a single time and
 * broadcast with DropState.Start.
 */
using REDLib;
using REDLib.Collections;
using REDLib.GameObjects;
using REDLib.GameObjects.Items;
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.BriefInfo;
using ZoneServer.Services;

namespace ZoneServer.Engines
{
    public class DropEngine : IEngine
    {
        public static volatile FastList<DropItem> Drops = new FastList<DropItem>();

        public void Main(long now)
        {
            for (int x = Drops.GetUpperBound(); x >= 0; x--)
            {
                DropItem ItemDrop = Drops[x];

                // Vanishing is checked first. Example: LootTime 30000 and VanishTime 60000 make a
                // drop lootable 30 s after DropTime and remove it at 60 s.
                if (now - ItemDrop.DropTime >= ItemDrop.ItemInstance.Item.VanishTime)
                {
                    Drops.Remove(ItemDrop);
                    DropService.RemoveFromMap(ItemDrop);
                    CardService.Cards.Remove(ItemDrop.ItemInstance);
                }
                else if (!ItemDrop.IsLootable && now - ItemDrop.DropTime >= ItemDrop.ItemInstance.Item.LootTime)
                {
                    ItemDrop.IsLootable = true;

                    new PROTO_NC_BRIEFINFO_DROPEDITEM_CMD(ItemDrop, DropState.Start).Broadcast(ItemDrop);
                }
            }
        }
    }
}
