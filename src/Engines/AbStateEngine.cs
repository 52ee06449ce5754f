/*
 * Tracks timed ability states and charged buffs in two static lists and expires them. Main counts
 * each state's KeepTime down in one-second steps and resends its info, then expires charged buffs
 * by wall-clock date. Expired entries go into side lists during the scans and are removed only
 * afterwards, so the lists being indexed do not change mid-loop. Add and Remove keep each engine
 * list and its owner's list in step, call AbStateService Init or Release, send the matching
 * packets, and drop the stored record.
 */
using REDLib;
using REDLib.Collections;
using REDLib.GameObjects;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Effects;
using REDLib.Networking;
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.Battle;
using REDLib.Networking.Messages.Structures.Charged;
using REDLib.Platform;
using System;
using ZoneServer.Services;

namespace ZoneServer.Engines
{
    public class AbStateEngine : IEngine
    {
        /// <summary>
        /// Holds every live state across all owners. Add and Remove keep it in step with each
        /// owner's own AbStates list.
        /// </summary>
        public static volatile FastList<AbStateInstance> AbStates = new FastList<AbStateInstance>();
        public static volatile FastList<ChargedBuff> ChargedBuffs = new FastList<ChargedBuff>();

        /// <summary>
        /// Staging lists that Main fills during its scans and empties at its end.
        /// </summary>
        private static volatile FastList<AbStateInstance> AbStatesBeingRemoved = new FastList<AbStateInstance>();
        private static volatile FastList<ChargedBuff> ChargedBuffsBeingRemoved = new FastList<ChargedBuff>();


        public void Main(long now)
        {
            for (int x = 0; x < AbStates.Count; x++)
            {
                AbStateInstance AbState = AbStates[x];

                // A state on a logged-out character is neither counted down nor removed while that
                // owner stays logged out.
                if ((AbState.Owner as Character)?.IsLoggedOut == true)
                {
                    continue;
                }

                if (AbState.Owner == null)
                {
                    AbStatesBeingRemoved.Add(AbState);
                    continue;
                }

                // A state ticks at most once per second. Example: KeepTime 2500 becomes 1500, then
                // 500, then -500 on the third tick, when it is removed. Ticks can drift later,
                // because each one restarts from the time it actually ran.
                if (now - AbState.LastUpdateTime >= 1000)
                {
                    AbState.LastUpdateTime = now;
                    AbState.KeepTime -= 1000;

                    if(AbState.Owner == null || AbState.KeepTime <= 0)
                    {
                        AbStatesBeingRemoved.Add(AbState);
                        continue;
                    }

                    // Update restamps LastUpdateTime with the current clock, replacing the now
                    // value set above.
                    AbStateService.Update(AbState, now);
                    Update(AbState);
                }
            }

            for (int x = 0; x < ChargedBuffs.Count; x++)
            {
                ChargedBuff ChargedBuff = ChargedBuffs[x];

                // Charged buffs expire by the UTC date, not by the tick value passed in.
                if (ChargedBuff.EndDate <= DateTime.UtcNow)
                {
                    ChargedBuffsBeingRemoved.Add(ChargedBuff);
                }
            }

            // Each collected state goes through Remove with the default withUpdate. Its owner
            // therefore gets a reset broadcast, and a player owner also gets a database delete.
            for (int x = AbStatesBeingRemoved.UpperBound; x >= 0; x--)
            {
                AbStateInstance AbState = AbStatesBeingRemoved[x];

                AbStates.Remove(AbState);
                Remove(AbState);
            }

            for (int x = ChargedBuffsBeingRemoved.UpperBound; x >= 0; x--)
            {
                ChargedBuff ChargedBuff = ChargedBuffsBeingRemoved[x];

                ChargedBuffs.Remove(ChargedBuff);
                Remove(ChargedBuff);
            }

            // Clearing here ensures a state collected on this tick is not handled again on the
            // next one.
            AbStatesBeingRemoved.Clear();
            ChargedBuffsBeingRemoved.Clear();
        }

        /// <summary>
        /// Owner must be non-null here, since Owner.Type is read. Only a player owner gets the
        /// no-effect info; the brief change is broadcast around any owner. The timestamp set here
        /// is what Main's one-second check measures from.
        /// </summary>
        public static void Update(AbStateInstance abstate)
        {
            if (abstate.Owner.Type == GameObjectType.Player)
            {
                new PROTO_NC_BAT_ABSTATEINFORM_NOEFFECT_CMD(abstate).Send((Character)abstate.Owner);
            }

            new PROTO_NC_BRIEFINFO_ABSTATE_CHANGE_CMD(abstate).Broadcast(abstate.Owner);

            abstate.LastUpdateTime = Time.Milliseconds();
        }

        public static void Add(AbStateInstance abstate)
        {
            // The set command is broadcast before the state is registered. The owner's client is
            // passed when the owner is a Character, and null otherwise.
            new PROTO_NC_BAT_ABSTATESET_CMD(abstate).Broadcast(abstate.Owner, (abstate.Owner as Character)?.Client);

            AbStates.Add(abstate);
            abstate.Owner.AbStates.Add(abstate);

            AbStateService.Init(abstate);

            // The first Update stamps LastUpdateTime, so the first one-second countdown comes
            // about a second after Add.
            Update(abstate);
        }

        /// <summary>
        /// When withPacket is false, the start message is skipped, but the buff is still registered
        /// with both lists and initialized.
        /// </summary>
        public static void Add(ChargedBuff chargedBuff, bool withPacket = true)
        {
            if (withPacket)
            {
                new PROTO_NC_CHARGED_BUFFSTART_CMD(chargedBuff).Send(chargedBuff.Owner);
            }

            ChargedBuffs.Add(chargedBuff);
            chargedBuff.Owner.ChargedBuffs.Add(chargedBuff);

            AbStateService.Init(chargedBuff);
        }

        /// <summary>
        /// A null state is ignored. Owner may already be null here, because Main removes ownerless
        /// states, so each owner-side step uses null-conditional access. The reset broadcast needs
        /// both withUpdate and a non-null Handle, and the database delete runs only for players.
        /// </summary>
        public static void Remove(AbStateInstance abstate, bool withUpdate = true)
        {
            if (abstate == null)
            {
                return;
            }

            AbStateService.Release(abstate);

            AbStates.Remove(abstate);
            abstate.Owner?.AbStates?.Remove(abstate);
            abstate.Owner?.ResetStateBit();

            if (withUpdate && abstate.Owner?.Handle != null)
            {
                new PROTO_NC_BAT_ABSTATERESET_CMD(abstate).Broadcast(abstate.Owner);
            }

            if (abstate.Owner?.Type == GameObjectType.Player)
            {
                AbStateService.DBDelete((Character)abstate.Owner, abstate);
            }
        }

        /// <summary>
        /// withUpdate controls the terminate message, which carries the buff's Key. withDelete
        /// controls the stored-record deletion. Main uses the defaults, so both happen.
        /// </summary>
        public static void Remove(ChargedBuff chargedBuff, bool withUpdate = true, bool withDelete = true)
        {
            if (chargedBuff == null)
            {
                return;
            }

            AbStateService.Release(chargedBuff);

            ChargedBuffs.Remove(chargedBuff);
            chargedBuff.Owner?.ChargedBuffs.Remove(chargedBuff);

            if (withUpdate)
            {
                new PROTO_NC_CHARGED_BUFFTERMINATE_CMD(chargedBuff.Key).Send(chargedBuff.Owner);
            }

            if (withDelete)
            {
                AbStateService.DBDelete(chargedBuff.Owner, chargedBuff);
            }
        }
    }
}
