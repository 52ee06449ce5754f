/*
 * Passes the client's battle requests to BattleLogic for the sender's character, reading the
 * fields in wire order. These are targeting, untargeting, auto attack, and casting a skill at an
 * object or at a field point.
 */
using REDLib.Mathematics;
using REDLib.Networking.Messages;
using ZoneServer.Logic;

namespace ZoneServer.Handlers
{
    public static class BatHandlers
    {
        [MessageHandler(NETCOMMAND.NC_BAT_TARGETTING_REQ)]
        public static void NC_BAT_TARGETTING_REQ(NetworkMessage Msg)
        {
            BattleLogic.Target(Msg.Client.Character, Msg.ReadUInt16());
        }

        [MessageHandler(NETCOMMAND.NC_BAT_UNTARGET_REQ)]
        public static void NC_BAT_UNTARGET_REQ(NetworkMessage Msg)
        {
            BattleLogic.UnTarget(Msg.Client.Character);
        }

        [MessageHandler(NETCOMMAND.NC_BAT_HIT_REQ)]
        public static void NC_BAT_HIT_REQ(NetworkMessage Msg)
        {
            BattleLogic.StartAutoAttack(Msg.Client.Character);
        }

        [MessageHandler(NETCOMMAND.NC_BAT_SKILLBASH_OBJ_CAST_REQ)]
        public static void NC_BAT_SKILLBASH_OBJ_CAST_REQ(NetworkMessage Msg)
        {
            // The skill ID comes before the target handle on the wire, and the local keeps that
            // read order plain.
            ushort skillID = Msg.ReadUInt16();
            BattleLogic.CastSkill(Msg.Client.Character, skillID, Msg.ReadUInt16());
        }

        [MessageHandler(NETCOMMAND.NC_BAT_SKILLBASH_FLD_CAST_REQ)]
        public static void NC_BAT_SKILLBASH_FLD_CAST_REQ(NetworkMessage Msg)
        {
            ushort skillID = Msg.ReadUInt16();
            // A field cast aims at a point made of two 32-bit coordinates instead of an object
            // handle.
            BattleLogic.CastFieldSkill(Msg.Client.Character, skillID, new Vector2(Msg.ReadUInt32(), Msg.ReadUInt32()));
        }
    }
}
