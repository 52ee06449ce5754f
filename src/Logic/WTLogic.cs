/*
 * Attaches a license item to a weapon. RegisterLicense finds both items from slot and flag pairs,
 * turns the license's index name into a mob ID, and lets LicenseService.Register approve it. It
 * then consumes the license item, adds the mob to the weapon's license list and refreshes both
 * client slots. Failures answer with code 2492, a license the weapon already holds answers 2491,
 * and success answers 2489.
 */
using REDLib.GameObjects;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Items;
using REDLib.Networking.Messages.Structures.Item;
using REDLib.Networking.Messages.Structures.WT;
using System;
using ZoneServer.Services;

namespace ZoneServer.Logic
{
    internal static class WTLogic
    {
        internal static void RegisterLicense(Character character, byte licenseSlot, byte licenseFlag, byte weaponSlot, byte weaponFlag, byte set)
        {
            // Retrieve items
            var license = character.GetInventory((ItemState)licenseFlag).GetItem(licenseSlot);
            // Each flag byte is cast to ItemState to choose which inventory its slot refers to.
            var weaponItem = character.GetInventory((ItemState)weaponFlag).GetItem(weaponSlot);

            // Ensure both items are found
            if (license == null || weaponItem == null)
            {
                // error
                new PROTO_NC_WT_LICENSE_ACK(licenseSlot, licenseFlag, weaponSlot, weaponFlag, set, 2492).Send(character);
                return;
            }

            // Parse license ID
            var indxName = license.Item.IndxName.Replace("WTL_", "");
            // The mob key is the index name without its "WTL_" prefix, so WTL_X looks up X. A null
            // entry gives -1.
            int mobID = Program.MobInfo[indxName]?.ID ?? -1;

            // Ensure mob ID is valid and item is a license, then register license
            if (license.Item.Class != ItemClass.License || mobID == -1 || !LicenseService.Register(character, mobID, license, weaponItem))
            {
                // error
                new PROTO_NC_WT_LICENSE_ACK(licenseSlot, licenseFlag, weaponSlot, weaponFlag, set, 2492).Send(character);
                return;
            }

            // Ensure weapon doesn't already have the same license
            if (weaponItem.Licenses.Exists(l => l.MobID == mobID))
            {
                // error
                new PROTO_NC_WT_LICENSE_ACK(licenseSlot, licenseFlag, weaponSlot, weaponFlag, set, 2491).Send(character);
                return;
            }

            // Inject license
            license.Inventory.RemoveItem(license);
            // The license item is removed before the weapon gains the new entry, which holds the
            // mob ID with zeros in its other two fields.
            weaponItem.Licenses.Add(new WeaponLicense(0, (ushort)mobID, 0));

            // Commit to inventory
            new PROTO_NC_ITEM_CELLCHANGE_CMD(license.InventoryNo, license.GetState(), license.InventoryNo, license.GetState(), null).Send(character);

            // The license slot was just refreshed with no item. The weapon is refreshed with an
            // equip change if it is equipped, or with a cell change otherwise.
            if (weaponItem.GetState() == ItemState.Equipped)
            {
                new PROTO_NC_ITEM_EQUIPCHANGE_CMD(weaponItem.InventoryNo, weaponItem.GetState(), weaponItem.InventoryNo, weaponItem).Send(character);
            }
            else
            {
                new PROTO_NC_ITEM_CELLCHANGE_CMD(weaponItem.InventoryNo, weaponItem.GetState(), weaponItem.InventoryNo, weaponItem.GetState(), weaponItem).Send(character);
            }

            new PROTO_NC_WT_LICENSE_ACK(licenseSlot, licenseFlag, weaponSlot, weaponFlag, set, 2489).Send(character);
        }
    }
}
