using System;
using REDLib.GameObjects.Items;

namespace REDLib.CollectCard
{
    /// <summary>A card a character registered in its collection.</summary>
    public class CardInstance
    {
        public Card Card { get; set; }
        public long Serial { get; set; }
        public byte StarCount { get; set; }
        public DateTime RegisterDate { get; set; }
        public byte BookmarkSlot { get; set; }

        public CardInstance(Card card)
        {
            Card = card;
        }

        /// <summary>Registers the card item: keeps its serial and stars.</summary>
        public CardInstance(Card card, ItemInstance item) : this(card)
        {
            Serial = Convert.ToInt64(item.Serial);
            StarCount = Convert.ToByte(item.StarCount);
        }
    }
}
