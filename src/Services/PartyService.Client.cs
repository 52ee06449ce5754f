/*
 * Sends party spawn info to a client and checks whether an invite to another client may go ahead.
 */
using REDLib.Networking;
using REDLib.Networking.Messages.Structures.Party;
using REDLib.World;
using ZoneServer.Engines;

namespace ZoneServer.Services
{
    internal static partial class PartyService
    {
        internal static void Spawn(Client Client, PartyMember PartyMember)
        {
            new PROTO_NC_PARTY_SPAWN_INFO_CMD(PartyMember).Send(Client);
        }

        internal static bool Invite(Client Client, Client Target)
        {
            var PlayerCharacter = Client.Character;
            // The target counts only if it is among the inviter's visible objects. A target out of
            // sight returns false and no packet is sent.
            var TargetCharacter = PlayerCharacter.VisibleObjects.Find(o => CharacterEngine.ByHandle(o, Target)) as REDLib.GameObjects.Characters.Character;

            if (TargetCharacter == null)
                return false;

            if(TargetCharacter.Party != null)
            {
                // A target already in a party gets the inviter a -1 reply, and the result is
                // false.
                new PROTO_NC_PARTY_INVITE_ACK(TargetCharacter.Name, -1).Send(Client);
                return false;
            }
            return true;
        }
    }
}
