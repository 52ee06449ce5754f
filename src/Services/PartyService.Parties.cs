/*
 * Keeps party state in two shared registries: the Parties list and PartyMembers, keyed by
 * character name. Create starts a one-member party whose master is both Master and Looter. Join
 * adds a member to the inviter's party. On login or map transfer, Login looks the character up by
 * name, copies its level and stats into the PartyMember, and sends party info to the character. It
 * then resends party info to each other online member on the same map.
 */
namespace ZoneServer.Services;

using REDLib.Collections;
using REDLib.Debugging;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects;
using REDLib.Networking;
using REDLib.Networking.Messages.Structures.Party;
using REDLib.Networking.Messages;
using REDLib.Party;
using REDLib.Mathematics;

using System;

internal static partial class PartyService
{
    public static FastList<Party> Parties = new();
    public static FastDictionary<string, PartyMember> PartyMembers = new();

    internal static void Create(PartyMember master)
    {
        // A member who already has a party is ignored, so nobody is entered twice.
        if (master.Party != null) { return; }

        Parties.Add(master.Party = new Party { Members = [master] });
        PartyMembers.Add(master.Name, master);
        master.Party.Master = master;
        master.Party.Looter = master;
    }
    internal static void Join(PartyMember inviter, PartyMember invited)
    {
        // Nothing happens if the inviter has no party or the invited member already belongs to
        // one.
        if (inviter.Party == null || invited.Party != null) { return; }

        invited.Party = inviter.Party;
        inviter.Party.Members.Add(invited);
        PartyMembers.Add(invited.Name, invited);
    }

    internal static void GetParty(Character character)
    {
        // Both fields are cleared first, so a character with no registry entry ends up with no
        // party.
        character.Party = null;
        character.PartyMember = null;

        if (PartyMembers.TryGetValue(character.Name, out PartyMember member))
        {
            character.Party = member.Party;
            character.PartyMember = member;
        }
    }

    internal static void Assign(PartyMember member, Character character)
    {
        member.Class = character.Class;
        member.Level = character.Level;
        member.Character = character;
        member.Position = character.Position;
        member.CurrentHP = character.Stats.CurrentHP;
        member.CurrentSP = character.Stats.CurrentSP;
        member.CurrentLP = character.Stats.CurrentLP;
        member.CurrentMaxHP = character.Stats.CurrentMaxHP;
        member.CurrentMaxSP = character.Stats.CurrentMaxSP;
        member.CurrentMaxLP = character.Stats.CurrentMaxLP;
    }

    /// <summary>
    /// Sends the overall party and member info blocks to a character.
    /// </summary>
    /// <param name="character"></param>
    internal static void SendPartyInfo(Party party, Character character)
    {
        try
        {
            if (party == null || character == null) { return; }
            // The slot number is the member's index in this filtered list plus one. Members
            // skipped because they are offline or on another map still use up a slot. For example,
            // with [A, self, B, C] and B offline, A is sent as slot 1 and C as slot 3.
            FastList<PartyMember> members = party.Members.Filter(memb => { return memb != character.PartyMember; });
            for (byte i = 0; i < members.Count; i++)
            {
                PartyMember member = members[i];
                if (!member.IsOnline || member.Position.Map != character.Position.Map) { continue; }

                _ = new PROTO_NC_PARTY_MEMBERINFORM_CMD((byte)(i + 1), member).Send(character);
                _ = new PROTO_NC_PARTY_MEMBERCLASS_CMD((byte)(i + 1), member).Send(character);
                _ = new PROTO_NC_PARTY_MEMBERLOCATION_CMD((byte)(i + 1), member).Send(character);
            }
        }
        catch (Exception e)
        {
            Log.Error("AssertParty", e.ToString());
        }
    }

    /// <summary>
    /// Finds and shares party member information on character map transfer or login.
    /// </summary>
    /// <param name="character"></param>
    internal static void Login(Character character)
    {
        GetParty(character);
        if (character.Party == null) { return; }

        // The current position is recorded as the last known party position.
        character.LastPartyPosition = new(character.Position);
        Vector2.Copy(character.Position, character.LastPartyPosition);

        Assign(character.PartyMember, character);
        
        SendPartyInfo(character.Party, character);

        for (int i = 0; i < character.Party.Members.Count; i++)
        {
            PartyMember member = character.Party.Members[i];
            // Each other online member on this map gets a fresh info send, so their list includes
            // the character who just arrived.
            if (member != character.PartyMember && member.IsOnline && member.Position.Map == character.Position.Map) { SendPartyInfo(character.Party, character.Party.Members[i].Character); }
        }
    }
}
