/*
 * On logout, deletes each item in the character's time-limit inventory from the last position
 * down, then runs the character logout without the flag.
 */
using REDLib.Networking;
using ZoneServer.Services;

namespace ZoneServer.Logic
{
    internal static class ClientLogic
    {
        internal static void Logout(Client Client, REDLib.LogoutType LogoutType)
        {
            var items = Client.Character.GetInventory(REDLib.GameObjects.Items.InventoryType.TimeLimit).Items;

            for (int pos = items.GetUpperBound(); pos >= 0; --pos)
                ItemService.Delete(items[pos]);

            CharacterLogic.Logout(Client.Character, false);
        }
    }
}
