/*
 * Runs one trade between two characters as the controller both hold. The constructor sends the
 * proposal, Accept or Reject answers it, and once started each side moves items to its trading
 * board, sets a cen amount, locks and approves. Every change to either board clears both sides'
 * locks and approvals, so the exchange happens only after both have locked and approved the same
 * contents. Public methods take SyncRoot and check IsStarted and IsEnded, so calls after End do
 * nothing or are refused. Cancel and a failed exchange put board items back, a successful exchange
 * hands them over, and End releases both characters.
 */
using System;
using REDLib.Collections;
using REDLib.Debugging;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Items;
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.Item;
using REDLib.Networking.Messages.Structures.Trade;
using REDLib.Threading;
using ZoneServer.Services;

namespace ZoneServer.Controllers
{
    /// <summary>A trade between two players: proposal, the two boards of items and cen, lock, decision and the exchange.</summary>
    public class PlayerTradeController : DefaultController
    {

        private class Side
        {
            public Character Character;
            public long Cen;
            public bool IsLocked;
            public bool IsDecided;
            /// <summary>
            /// Maps each item on this side's trading board to the inventory cell it came from, so
            /// it can be put back there.
            /// </summary>
            public readonly FastDictionary<ItemInstance, byte> FromSlots = new FastDictionary<ItemInstance, byte>();
        }

        /// <summary>
        /// Guards every public method; Main reads state without it and reaches it only through
        /// Cancel.
        /// </summary>
        private readonly object SyncRoot = new object();
        private readonly Side Requester;
        private readonly Side Requested;
        /// <summary>
        /// IsStarted is set once by Accept and IsEnded once by End; after End, every method returns
        /// early.
        /// </summary>
        private bool IsStarted;
        private bool IsEnded;

        public PlayerTradeController(Character requester, Character requested)
        {
            Requester = new Side { Character = requester };
            Requested = new Side { Character = requested };

            // the Controller setter also puts this controller among those ticked
            foreach (var side in new[] { Requester, Requested })
            {
                side.Character.IsTrading = true;
                side.Character.Controller = this;
            }

            // Asks the requested character, naming the requester by handle.
            Send(requested, NETCOMMAND.NC_TRADE_PROPOSE_ASK_REQ, m => m.Write((ushort)requester.Handle));
        }

        public override void Main(long now)
        {
            // a partner gone from the map ends the trade
            if (IsEnded)
            {
                return;
            }

            if (Requester.Character.IsLoggedOut || Requested.Character.IsLoggedOut ||
                Requester.Character.Position.Map != Requested.Character.Position.Map)
            {
                // A logged-out requester is named as the one who cancelled; otherwise the
                // requested side is, also when the two are only on different maps.
                Cancel(Requester.Character.IsLoggedOut ? Requester.Character : Requested.Character);
            }
        }

        public void Accept()
        {
            lock (SyncRoot)
            {
                // Accepting is possible only once, and only while the proposal is pending.
                if (IsEnded || IsStarted)
                {
                    return;
                }

                IsStarted = true;
                Send(Requester.Character, NETCOMMAND.NC_TRADE_START_CMD, m => m.Write((ushort)Requested.Character.Handle));
                Send(Requested.Character, NETCOMMAND.NC_TRADE_START_CMD, m => m.Write((ushort)Requester.Character.Handle));
            }
        }

        public void Reject()
        {
            lock (SyncRoot)
            {
                if (IsEnded || IsStarted)
                {
                    return;
                }

                // Only the requester is told of the refusal.
                new PROTO_NC_TRADE_PROPOSENO_ACK().Send(Requester.Character);
                End();
            }
        }

        public void Cancel(Character character)
        {
            lock (SyncRoot)
            {
                if (IsEnded)
                {
                    return;
                }

                // A character who is neither side is treated as the requester.
                var me = SideOf(character) ?? Requester;
                var other = Other(me);

                // Before Accept no items can be on the boards, because AddItem needs IsStarted, so
                // only the proposal is withdrawn; afterwards both boards go back to their owners
                // first.
                if (!IsStarted)
                {
                    Send(other.Character, NETCOMMAND.NC_TRADE_PROPOSE_CANCELED_CMD, m => m.Write((ushort)me.Character.Handle));
                }
                else
                {
                    ReturnBoard(Requester);
                    ReturnBoard(Requested);
                    Send(me.Character, NETCOMMAND.NC_TRADE_CANCEL_ACK, m => m.Write((ushort)0));
                    Send(other.Character, NETCOMMAND.NC_TRADE_CANCEL_CMD, null);
                }

                End();
            }
        }

        public void AddItem(Character character, ItemInstance item)
        {
            lock (SyncRoot)
            {
                var me = SideOf(character);
                var board = character.GetInventory(InventoryType.Trading);

                // Refused when the trade is not running, the side is locked, the item is already
                // on the board, it is bound against trading, or the trading inventory has no free
                // cell.
                if (!IsStarted || IsEnded || me == null || me.IsLocked || me.FromSlots.ContainsKey(item) ||
                    item.Item.Binding.NoTrade || !board.GetFreeSlot(out byte boardSlot))
                {
                    new PROTO_NC_TRADE_UPBOARDFAIL_ACK().Send(character);
                    return;
                }

                byte fromSlot = item.InventoryNo;
                var fromState = item.GetState();
                // The item leaves its inventory cell and lands in the free board cell; the
                // original cell is kept in FromSlots.
                item.Inventory.RemoveItem(item);
                item.InventoryNo = boardSlot;
                item.Inventory = board;
                board.AddItem(item);
                me.FromSlots.Add(item, fromSlot);

                // Any board change clears locks and approvals on both sides.
                Unlock();
                // The old cell is sent with no item, which empties it on the client.
                new PROTO_NC_ITEM_CELLCHANGE_CMD(fromSlot, fromState, fromSlot, fromState, null).Send(character);
                Send(character, NETCOMMAND.NC_TRADE_UPBOARD_ACK, m => { m.Write(boardSlot); m.Write(fromSlot); });
                new PROTO_NC_TRADE_OPPOSITUPBOARD_CMD(boardSlot, item).Send(Other(me).Character);
            }
        }

        public void RemoveItem(Character character, ItemInstance item)
        {
            lock (SyncRoot)
            {
                var me = SideOf(character);
                if (!IsStarted || IsEnded || me == null || me.IsLocked || !me.FromSlots.ContainsKey(item))
                {
                    return;
                }

                // The board cell must be read before ReturnItem moves the item and changes
                // InventoryNo.
                byte boardSlot = item.InventoryNo;
                byte toSlot = ReturnItem(me, item);

                Unlock();
                Send(character, NETCOMMAND.NC_TRADE_DOWNBOARD_ACK, m => { m.Write(boardSlot); m.Write(toSlot); });
                Send(Other(me).Character, NETCOMMAND.NC_TRADE_OPPOSITDOWNBOARD_CMD, m => m.Write(boardSlot));
            }
        }

        public void ChangeMoney(Character character, long amount)
        {
            lock (SyncRoot)
            {
                var me = SideOf(character);
                // The amount must lie between zero and the character's current cen; it is only
                // recorded here and moves at the exchange.
                if (!IsStarted || IsEnded || me == null || me.IsLocked || amount < 0 || amount > character.Cen)
                {
                    Send(character, NETCOMMAND.NC_TRADE_CENBOARDINGFAIL_ACK, m => m.Write((ushort)0));
                    return;
                }

                me.Cen = amount;

                Unlock();
                Send(character, NETCOMMAND.NC_TRADE_CENBOARDING_ACK, m => m.Write((ulong)amount));
                Send(Other(me).Character, NETCOMMAND.NC_TRADE_OPPOSITCENBOARDING_CMD, m => m.Write((ulong)amount));
            }
        }

        public void Lock(Character character)
        {
            lock (SyncRoot)
            {
                var me = SideOf(character);
                if (!IsStarted || IsEnded || me == null || me.IsLocked)
                {
                    Send(character, NETCOMMAND.NC_TRADE_BOARDLOCKFAIL_ACK, m => m.Write((ushort)0));
                    return;
                }

                me.IsLocked = true;
                Send(character, NETCOMMAND.NC_TRADE_BOARDLOCK_ACK, null);
                Send(Other(me).Character, NETCOMMAND.NC_TRADE_OPPOSITBOARDLOCK_CMD, null);
            }
        }

        public void Approve(Character character)
        {
            lock (SyncRoot)
            {
                var me = SideOf(character);
                // Approval needs both boards locked and is accepted once per side until an Unlock
                // clears it.
                if (!IsStarted || IsEnded || me == null || me.IsDecided || !Requester.IsLocked || !Requested.IsLocked)
                {
                    Send(character, NETCOMMAND.NC_TRADE_DECIDEFAIL_ACK, m => m.Write((ushort)0));
                    return;
                }

                me.IsDecided = true;
                Send(character, NETCOMMAND.NC_TRADE_DECIDE_ACK, null);
                Send(Other(me).Character, NETCOMMAND.NC_TRADE_OPPOSITDECIDE_CMD, null);

                // The second approval triggers the exchange inside the same lock.
                if (Requester.IsDecided && Requested.IsDecided)
                {
                    Exchange();
                }
            }
        }

        private void Exchange()
        {
            // Checked again at exchange time: each receiver needs at least as many empty inventory
            // cells as the items it gets, and each side must still own the cen it offered, as that
            // amount was checked only at boarding.
            if (!CanReceive(Requester, Requested) || !CanReceive(Requested, Requester) ||
                Requester.Cen > Requester.Character.Cen || Requested.Cen > Requested.Character.Cen)
            {
                ReturnBoard(Requester);
                ReturnBoard(Requested);
                Send(Requester.Character, NETCOMMAND.NC_TRADE_TRADEFAIL_CMD, m => m.Write((ushort)0));
                Send(Requested.Character, NETCOMMAND.NC_TRADE_TRADEFAIL_CMD, m => m.Write((ushort)0));
                End();
                return;
            }

            // The item lists are copied before FromSlots is cleared, because Give walks them
            // afterwards.
            var toRequested = new FastList<ItemInstance>(Requester.FromSlots.Keys);
            var toRequester = new FastList<ItemInstance>(Requested.FromSlots.Keys);
            Requester.FromSlots.Clear();
            Requested.FromSlots.Clear();

            Give(toRequested, Requester.Character, Requested.Character);
            Give(toRequester, Requested.Character, Requester.Character);

            // Each side ends with its cen minus what it offered plus what it got. Offering 100
            // against 40, a requester with 500 gets 440 and a requested side with 200 gets 260;
            // equal amounts would change nothing, so they are skipped.
            if (Requester.Cen != Requested.Cen)
            {
                CharacterService.ChangeCen(Requester.Character, Requester.Character.Cen - Requester.Cen + Requested.Cen);
                CharacterService.ChangeCen(Requested.Character, Requested.Character.Cen - Requested.Cen + Requester.Cen);
            }

            Send(Requester.Character, NETCOMMAND.NC_TRADE_TRADECOMPLETE_CMD, null);
            Send(Requested.Character, NETCOMMAND.NC_TRADE_TRADECOMPLETE_CMD, null);
            Log.Info($"Trade completed between '{Requester.Character.Name}' and '{Requested.Character.Name}'");
            End();
        }

        private static bool CanReceive(Side receiver, Side giver) =>
            receiver.Character.GetInventory(InventoryType.Inventory).EmptyCellCount >= giver.FromSlots.Count;

        private static void Give(FastList<ItemInstance> items, Character from, Character to)
        {
            var inventory = to.GetInventory(InventoryType.Inventory);
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                item.Inventory.RemoveItem(item);

                if (!inventory.GetFreeSlot(out byte slot))
                {
                    Log.Error($"PlayerTradeController::Give -> no room left for {item.Item.ID} of '{from.Name}' in '{to.Name}'");
                    continue;
                }

                // The receiver becomes the owner, gets the item in its first free cell and is sent
                // that cell; the save runs on the thread pool.
                item.Owner = to;
                item.InventoryNo = slot;
                item.Inventory = inventory;
                inventory.AddItem(item);

                new PROTO_NC_ITEM_CELLCHANGE_CMD(slot, item.GetState(), slot, item.GetState(), item).Send(to);
                ThreadPool.Instance.QueueWorkItem(() => ItemService.Save(item));
            }
        }

        private byte ReturnItem(Side side, ItemInstance item)
        {
            var inventory = side.Character.GetInventory(InventoryType.Inventory);
            byte slot = side.FromSlots[item];
            side.FromSlots.Remove(item);
            item.Inventory.RemoveItem(item);

            // The item goes back to its original cell, or to a free cell when that one has been
            // filled meanwhile.
            if (inventory.GetItem(slot) != null && inventory.GetFreeSlot(out byte freeSlot))
            {
                slot = freeSlot;
            }

            item.InventoryNo = slot;
            item.Inventory = inventory;
            inventory.AddItem(item);
            new PROTO_NC_ITEM_CELLCHANGE_CMD(slot, item.GetState(), slot, item.GetState(), item).Send(side.Character);
            return slot;
        }

        private void ReturnBoard(Side side)
        {
            // Iterates a copy because ReturnItem removes each entry from FromSlots.
            foreach (var item in new FastList<ItemInstance>(side.FromSlots.Keys))
            {
                ReturnItem(side, item);
            }
        }

        private void Unlock()
        {
            foreach (var side in new[] { Requester, Requested })
            {
                // Approvals are always cleared; unlock messages go only for a side that was
                // locked, to it and to its partner.
                side.IsDecided = false;
                if (side.IsLocked)
                {
                    side.IsLocked = false;
                    Send(side.Character, NETCOMMAND.NC_TRADE_BOARDUNLOCK_CMD, null);
                    Send(Other(side).Character, NETCOMMAND.NC_TRADE_OPPOSITBOARDUNLOCK_CMD, null);
                }
            }
        }

        private void End()
        {
            IsEnded = true;
            foreach (var side in new[] { Requester, Requested })
            {
                side.Character.IsTrading = false;
                // The default controller is put back only when the character still holds this one.
                if (side.Character.Controller == this)
                {
                    side.Character.Controller = new DefaultController();
                }
            }

            // Also removes the controller from the shared list of ticked controllers.
            Character.ActiveControllers.RemoveSafe(this);
        }

        private Side SideOf(Character character) =>
            character == Requester.Character ? Requester : character == Requested.Character ? Requested : null;

        private Side Other(Side side) => side == Requester ? Requested : Requester;

        private static void Send(Character character, NETCOMMAND command, Action<NetworkMessage> write)
        {
            var message = new NetworkMessage(command);
            // A null writer sends the command with no body.
            write?.Invoke(message);
            message.Send(character.Client);
        }
    }
}
