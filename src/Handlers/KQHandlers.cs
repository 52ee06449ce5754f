/*
 * Reads the head of the KQ make request and passes the message itself to KQLogic.Make, which reads
 * whatever follows. The head is a map index of IDENTIFIER_LENGTH characters, a 32-bit handle and a
 * 16-bit player count.
 */
using REDLib.Networking.Messages;
using ZoneServer.Logic;

namespace ZoneServer.Handlers
{
    public static class KQHandlers
    {
        [MessageHandler(NETCOMMAND.NC_KQ_W2Z_MAKE_REQ)]
        public static void NC_KQ_W2Z_MAKE_REQ(NetworkMessage Msg)
        {
            string mapIndx = Msg.ReadString(REDLib.Constants.IDENTIFIER_LENGTH);
            int handle = Msg.ReadInt32();
            ushort playerCount = Msg.ReadUInt16();
            KQLogic.Make(mapIndx, handle, playerCount, Msg);
        }
    }
}
