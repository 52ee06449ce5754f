/*
 * Builds the card collection replies. Each constructor writes its values in the order the reply
 * carries them.
 */
using REDLib.GameObjects.Items;

namespace REDLib.Networking.Messages.Structures.Collect
{
    public class PROTO_NC_COLLECT_CARDREGIST_ACK : NetworkMessage
    {
        /// <summary>A card item registered into the collection: its card, serial and stars.</summary>
        public PROTO_NC_COLLECT_CARDREGIST_ACK(ItemInstance card) : base(NETCOMMAND.NC_COLLECT_CARDREGIST_ACK)
        {
            // The card ID, then the item's serial widened to ulong, then its star count.
            Write(card.CardID);
            Write((ulong)card.Serial);
            Write(card.StarCount);
        }
    }

    public class PROTO_NC_COLLECT_BOOKMARK_REGIST_ACK : NetworkMessage
    {
        public PROTO_NC_COLLECT_BOOKMARK_REGIST_ACK(ushort bookmarkSlot, ushort cardID) : base(NETCOMMAND.NC_COLLECT_BOOKMARK_REGIST_ACK)
        {
            // The bookmark slot is written before the card ID.
            Write(bookmarkSlot);
            Write(cardID);
        }
    }

    public class PROTO_NC_COLLECT_REWARD_ACK : NetworkMessage
    {
        public PROTO_NC_COLLECT_REWARD_ACK(ushort rewardID) : base(NETCOMMAND.NC_COLLECT_REWARD_ACK)
        {
            Write(rewardID);
        }
    }
}
