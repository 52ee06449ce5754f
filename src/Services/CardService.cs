/*
 * Handles collection cards: weighted drop choice, registration, favorites and rewards. Each write
 * first runs a stored procedure over the server's ODBC connection, and the character's in-memory
 * lists are updated afterwards. Register reuses Favorite to carry a bookmark over to the new card
 * instance, then grants the card's titles.
 */
using System;
using System.Linq;
using REDLib.Collections;
using REDLib.CollectCard;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Items;
using REDLib.Mathematics;
using REDLib.Networking.Messages.Structures.Characters;
using REDLib.Networking.Messages.Structures.Gamble;
using REDLib.SQL;
using Math = System.Math;
using REDLib.CharacterTitles;

namespace ZoneServer.Services {
    /*
     * Purpose: handles card collection registration, favorites and rewards, stored in the database (Collection tables)
     */


    internal static class CardService {
        internal static FastList<ItemInstance> Cards = new FastList<ItemInstance>();

        /// <summary>
        /// Redraws until no card in Cards carries the value, so serials are unique only within that
        /// list.
        /// </summary>
        internal static int GenerateSerial() {
            var ret = Mathd.Rnd.Next();
            while (Cards.Exists(c => c.Serial == ret)) ret = Mathd.Rnd.Next();

            return ret;
        }

        /// <summary>
        /// Picks one card from the mob's group, weighted by DropRate. Example: rates 10, 30 and 60
        /// sum to 100. A roll of 75 passes the last card (75 ≥ 60, leaving 15), then takes the
        /// middle one (15 &lt; 30).
        /// </summary>
        internal static Card Choose(string mobIndx) {
            uint mobGroup = Program.CollectCardMobGroup[mobIndx];
            var cards = Program.CollectCard[mobGroup];
            var upper = cards.Sum(c => c.DropRate);
            var chance = Mathd.Rnd.Next(upper);
            Card card = null;

            for (var i = cards.GetUpperBound(); i >= 0; i--) {
                var cur = cards[i];
                if (chance < cur.DropRate) {
                    card = cur;
                    break;
                }

                chance -= cur.DropRate;
            }

            return card;
        }

        internal static void Register(Character character, ItemInstance item) {
            using (var sp = new StoredProcedure("usp_Collection_setCard", Program.ServerInstance.ODBCConnection)) {
                sp.AddParameter("nCharNo", character.CharNo);
                sp.AddParameter("nCardID", (int) item.CardID);
                sp.AddParameter("nSerialNo", Convert.ToInt64(item.Serial));
                sp.AddParameter("nStarNumber", item.StarCount);
                sp.AddParameter("nItemKey", item.Key);
                sp.AddOutput<int>("nRet");
                sp.Run();
            }

            // For an unknown CardID, only the database write happens.
            if (!Program.CollectCardByID.TryGetValue(item.CardID, out Card card)) return;

            var cInst = new CardInstance(card, item) {RegisterDate = DateTime.Now};

            // Any earlier instance of the same card is replaced, so one is held per card ID.
            character.Cards
                .RemoveAll(c => c.Card.ID == card.ID);

            // A bookmarked card keeps its slot through the new instance.
            var fav = character.FavoriteCards.First(f => f.Card.ID == card.ID);
            if (fav != null)
                Favorite(character, cInst, fav.BookmarkSlot, true);

            character.Cards.Add(cInst);

            card.Titles.Copy(out FastList<CHARACTER_TITLE_TYPE> titles);
            for (var i = 0; i < titles.Count; i++)
                CharacterTitleService.Give(titles[i], 0, character);
        }

        /// <summary>
        /// Writes the slot to the database with register as bRegist. It then swaps the in-memory
        /// favorite for this card ID, whatever register says.
        /// </summary>
        internal static void Favorite(Character character, CardInstance card, byte slot,
            bool register = true) {
            using (var sp = new StoredProcedure("usp_Collection_setFavorites", Program.ServerInstance.ODBCConnection)) {
                sp.AddParameter("nCharNo", character.CharNo);
                sp.AddParameter("nSlotNo", slot);
                sp.AddParameter("nCardID", (int) card.Card.ID);
                sp.AddParameter("bRegist", register);
                sp.AddOutput<int>("nRet");
                sp.Run();
            }

            card.BookmarkSlot = slot;

            character.FavoriteCards
                .RemoveAll(c => c.Card.ID == card.Card.ID);
            character.FavoriteCards.Add(card);
        }

        /// <summary>
        /// Both lookups must succeed before anything is written; the item then goes to the Card
        /// inventory with the reward's RewardLot.
        /// </summary>
        internal static void GetReward(Character character, ushort rewardID, ushort itemID) {
            if (!Program.ItemInfo.TryGetValue(itemID, out Item item)
                || !Program.CollectCardReward.TryGetValue(rewardID, out CardReward reward)) return;

            using (var sp = new StoredProcedure("usp_Collection_setReward", Program.ServerInstance.ODBCConnection)) {
                sp.AddParameter("nCharNo", character.CharNo);
                sp.AddParameter("nReward", (int) rewardID);
                sp.AddOutput<int>("nRet");
                sp.Run();
            }

            character.Rewards.Add(reward);
            ItemService.Give(ItemService.Instantiate(item), reward.RewardLot, character, InventoryType.Card);
        }
    }
}
