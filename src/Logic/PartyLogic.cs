/*
 * Keeps party bookkeeping keyed by character name in PartyService.PartyMembers. Create and Join
 * add a new PartyMember; when that character is online here, they refresh its party and announce
 * the login to the others. Leave unlinks a member and dissolves any party left with one member or
 * fewer. ChangeMaster only reassigns Master.
 */
using REDLib.GameObjects.Characters;
using REDLib.Party;
using REDLib.GameObjects;
using REDLib.Networking.Messages.Structures.Party;
using ZoneServer.Services;
using REDLib.GameObjects.Mobs;
using REDLib.GameObjects.NPC;
using REDLib.Extensions;
using REDLib.World;
using System.Collections.Generic;
using System;

namespace ZoneServer.Logic
{
    internal static class PartyLogic
    {
        /// <summary>
        /// A name that already has a member entry is ignored, so nobody is placed in a second
        /// party.
        /// </summary>
        internal static void Create(string name, byte level, byte classID)
        {
            // Check if the member already exists
            if (PartyService.PartyMembers.ContainsKey(name)) return;

            // Create party
            var member = new PartyMember(name, level, classID);
            PartyService.Create(member);

            // Refresh party
            if (member.Party != null &&
                CharacterService.TryGetCharacter(name, out var character))
            {
                // Reached only if PartyService.Create attached a party to the member and the
                // character is online on this zone. Offline members are only recorded.
                PartyService.GetParty(character);

                // Notify party members
                PartyService.Login(character);
            }
        }

        internal static void Join(string inviter, string name, byte level, byte classID)
        {
            // A join needs the inviter to have a member entry and the invitee to have none;
            // otherwise nothing changes.
            if (!PartyService.PartyMembers.TryGetValue(inviter, out var member) ||
                PartyService.PartyMembers.ContainsKey(name)) return;

            PartyMember invitee = new PartyMember(name, level, classID);
            PartyService.Join(member, invitee);

            // Retrieve online invitee info
            if (invitee.Party != null &&
                CharacterService.TryGetCharacter(name, out var character))
            {
                // refresh party on the server side
                PartyService.GetParty(character);

                // tell party members to refresh party
                PartyService.Login(character);

                // set title time in case of a full party
                if (invitee.Party.Members.Count == 5)
                {
                    // Called only when the count after this join is exactly five.
                    CharacterTitleService.PartyJoin(character, invitee.Party);
                }
            }
        }

        internal static void Leave(string memberName)
        {
            // Find member refs
            if (!PartyService.PartyMembers.TryGetValue(memberName, out var member)) return;

            // Remove from server
            PartyService.PartyMembers.Remove(memberName);
            // The member leaves both the name index and the party list before the online cleanup,
            // so the dissolution check below counts only the members who remain.
            member.Party.Members.Remove(member);

            // Update online members
            if (member.IsOnline)
            {
                // The passenger is dismounted first because member.Character is cleared a few
                // lines below and could no longer be reached.
                if (member.Character.Mount?.Passenger != null)
                {
                    MoverService.LeaveMount(member.Character.Mount.Passenger);
                }

                member.Character.Party = null;
                member.Character.PartyMember = null;
                member.Character = null;
            }

            // Check for party dissociation
            if (member.Party.Members.Count <= 1)
            {
                // With one member or none left, the party is dissolved: each remaining member is
                // unlinked the same way, and the party is dropped from PartyService.Parties.
                // Example: one member of a two-person party leaves, one remains, and both end up
                // without a party.
                member.Party.ToMembers(memb =>
                {
                    PartyService.PartyMembers.Remove(memb.Name);
                    memb.Party.Members.Remove(memb);

                    if (memb.IsOnline)
                    {
                        memb.Character.Party = null;
                        memb.Character.PartyMember = null;
                        memb.Character = null;
                    }

                    memb.Party = null;
                    memb = null;
                });

                member.Party.Members.Clear();

                PartyService.Parties.Remove(member.Party);
            }

            // Discard member instance
            member.Party = null;
            member = null;
        }

        /// <summary>
        /// Unknown names are ignored, and no notice is sent from here.
        /// </summary>
        internal static void ChangeMaster(string memberName)
        {
            // Find member refs
            if (!PartyService.PartyMembers.TryGetValue(memberName, out var member)) return;

            // Change
            member.Party.Master = member;
        }
    }
}
