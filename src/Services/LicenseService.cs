/*
 * Attaches mob licences to weapons, loads them and a weapon title from the database, and counts
 * kills on them. Register checks the weapon and stores a new licence in the next free slot, then
 * deletes the licence item. Update finds the slot of the killed mob, raises its kill count, and
 * queues SaveLicense. The slot passed to SaveLicense is the licence's index in the weapon's
 * Licenses list, and GetMobList refills that list in the order the rows are read.
 */
using System;
using REDLib.Debugging;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Items;
using REDLib.GameObjects.Mobs;
using REDLib.Networking.Messages.Structures.Item;
using REDLib.SQL;
using REDLib.Threading;

namespace ZoneServer.Services
{
    /// <summary>Weapon licences: a weapon holds up to three, each counting the kills of one mob, and a title; kept in the database.</summary>
    internal static class LicenseService
    {
        /// <summary>
        /// This cap limits both Register and how many rows GetMobList loads.
        /// </summary>
        private const int MaxLicenses = 3;

        /// <summary>Records a licence on a weapon and uses up the licence item. A licence the weapon already has is left to the caller to refuse.</summary>
        internal static bool Register(Character character, int mobID, ItemInstance license, ItemInstance weapon)
        {
            if (weapon == null || license == null || weapon.Item.Class != ItemClass.Weapon)
            {
                return false;
            }

            // A licence for the same mob returns true with nothing stored and the licence item
            // left in place.
            if (weapon.Licenses.Exists(l => l.MobID == mobID))
            {
                return true;
            }

            // For example, with 3 licences the call returns false, and with 2 the new one goes to
            // slot 2.
            if (weapon.Licenses.Count >= MaxLicenses)
            {
                return false;
            }

            try
            {
                // A weapon that is not yet stored is saved here at once, not queued, so it has a
                // key before the licence row is written.
                if (weapon.Key <= 0)
                {
                    ItemService.Save(weapon);
                }

                // A new licence starts at level 0 with zero kills in the slot equal to the current
                // count, so slots fill 0, 1, 2 in order.
                SaveLicense(weapon, weapon.Licenses.Count, new WeaponLicense(0, (ushort)mobID, 0));
                ItemService.Delete(license);
            }
            catch (Exception ex)
            {
                Log.Error($"LicenseService::Register -> '{character.Name}' weapon {weapon.Key}: {ex}");
                return false;
            }

            return true;
        }

        /// <summary>Loads the licences (mob and kill count) of a weapon.</summary>
        internal static void GetMobList(ItemInstance item)
        {
            // The list is cleared first so a reload replaces the licences instead of adding to
            // them.
            item.Licenses.Clear();

            using (var stored = new StoredProcedure("p_Item_GetLicenseList", Program.ServerInstance.ODBCConnection))
            {
                stored.AddParameter("nItemKey", item.Key);
                using (var reader = stored.RunReader())
                {
                    // Reading stops at three licences. Columns 1 to 3 hold the mob, the kills and
                    // the level.
                    while (reader.Read() && item.Licenses.Count < MaxLicenses)
                    {
                        ushort mobID = Convert.ToUInt16(reader.GetValue(1));
                        uint kills = Convert.ToUInt32(reader.GetValue(2));
                        byte level = Convert.ToByte(reader.GetValue(3));
                        item.Licenses.Add(new WeaponLicense(level, mobID, kills));
                    }
                }
            }
        }

        /// <summary>Loads the title a weapon bears.</summary>
        internal static void GetTitle(ItemInstance item)
        {
            using (var stored = new StoredProcedure("p_Item_GetWeaponTitle", Program.ServerInstance.ODBCConnection))
            {
                stored.AddParameter("nItemKey", item.Key);
                using (var reader = stored.RunReader())
                {
                    // With no row, or a null title, the title is an empty string.
                    item.Title = reader.Read() && !reader.IsDBNull(0) ? reader.GetString(0) : string.Empty;
                }
            }
        }

        /// <summary>Counts a kill on the licence of the killed mob on the killer's weapon, if it has one.</summary>
        internal static void Update(Character character, MobInstance mob)
        {
            var weapon = character?.Weapon;
            if (weapon == null || mob?.Mob == null)
            {
                return;
            }

            // The index found here is also the slot the queued save writes to.
            int slot = weapon.Licenses.FindIndex(l => l.MobID == mob.Mob.ID);
            if (slot < 0)
            {
                return;
            }

            var license = weapon.Licenses[slot];
            // A count at uint.MaxValue stays there, so it never wraps to zero.
            if (license.KillCount == uint.MaxValue)
            {
                return;
            }

            license.KillCount++;
            ThreadPool.Instance.QueueWorkItem(() => SaveLicense(weapon, slot, license));

            // The client gets the weapon again with its current state.
            new PROTO_NC_ITEM_EQUIPCHANGE_CMD(weapon.InventoryNo, weapon.GetState(), weapon.InventoryNo, weapon).Send(character);
        }

        private static void SaveLicense(ItemInstance weapon, int slot, WeaponLicense license)
        {
            using (var stored = new StoredProcedure("p_Item_SetLicense", Program.ServerInstance.ODBCConnection))
            {
                stored.AddParameter("nItemKey", weapon.Key);
                stored.AddParameter("nSlot", (byte)slot);
                stored.AddParameter("nMobID", (int)license.MobID);
                // The count is passed as a long so every uint value fits.
                stored.AddParameter("nKillCount", (long)license.KillCount);
                stored.AddParameter("nLevel", license.Level);
                stored.Run();
            }
        }
    }
}
