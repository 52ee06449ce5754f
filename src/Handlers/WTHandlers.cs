/*
 * Reads the five one-byte fields of a license registration (license slot and flag, weapon slot and
 * flag, and set). It passes them in that order to WTLogic.RegisterLicense for the sender's
 * character.
 */
using REDLib.Networking.Messages;
using ZoneServer.Logic;

namespace ZoneServer.Handlers
{
    public static class WTHandlers
    {
        [MessageHandler(NETCOMMAND.NC_WT_LICENSE_REQ)]
        public static void NC_WT_LICENSE_REQ(NetworkMessage msg)
        {
            byte licenseSlot = msg.ReadByte();
            byte licenseFlag = msg.ReadByte();
            byte weaponSlot = msg.ReadByte();
            byte weaponFlag = msg.ReadByte();
            byte set = msg.ReadByte();
            WTLogic.RegisterLicense(msg.Client.Character, licenseSlot, licenseFlag, weaponSlot, weaponFlag, set);
        }
    }
}
