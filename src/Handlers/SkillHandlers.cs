/*
 * Passes the client's choice of production field, a 16-bit value, to SkillLogic for the sender's
 * character.
 */
using REDLib.Networking.Messages;
using ZoneServer.Logic;

namespace ZoneServer.Handlers
{
    public static class SkillHandlers
    {
        [MessageHandler(NETCOMMAND.NC_SKILL_PRODUCTFIELD_REQ)]
        public static void NC_SKILL_PRODUCTFIELD_REQ(NetworkMessage Msg)
        {
            SkillLogic.ChooseProduction(Msg.Client.Character, Msg.ReadUInt16());
        }
    }
}
