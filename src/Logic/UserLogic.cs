/*
 * Loads the charged items stored for the character's user account by UserNo and sends them all in
 * one CHARGEDINVENOPEN acknowledgement with two fixed leading values. The list is loaded again
 * from ChargedService on each call.
 */
using ZoneServer.Services;
using REDLib.GameObjects;
using REDLib.GameObjects.Items;
using REDLib.GameObjects.Characters;
using REDLib.Collections;
using REDLib.Networking.Messages.Structures.Item;

namespace ZoneServer.Logic
{
    internal static class UserLogic
    {
        internal static void SendChargedItems(Character character, ushort page)
        {
            // Load charged items
            FastList<UserChargedItem> chargedItems = ChargedService.GetChargedItems(character.UserNo);

            // Send
            new PROTO_NC_ITEM_CHARGEDINVENOPEN_ACK(
                0x1041,
                0x3,
                chargedItems
                ).Send(character);
        }
    }
}
