/*
 * Checks requests to ride as a passenger on another character's mover, or to leave it, and hands
 * accepted changes to MoverService.
 */
using REDLib.GameObjects;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Movers;
using REDLib.Party;

using ZoneServer.Services;

namespace ZoneServer.Logic
{
    internal static class MoverLogic
    {
        internal static void JoinRide(Character character, ushort mountObjectID, byte mountSlot)
        {
            // Joining needs all of these: the character is not already mounted, the ID names a
            // Mover object, its owner is in the character's party, it has no passenger, and it has
            // more than one character slot.
            if (character.Mount != null) return;

            if (!(MapService.FindObject(character.Position.Map, mountObjectID) is MoverInstance mount) ||
                mount.Type != GameObjectType.Mover) return;

            if (!character.Party.Members.Contains(mount.Owner.PartyMember)) return;
            if (mount.Passenger != null) return;
            if (mount.Mover.MaxCharSlot <= 1) return;

            MoverService.JoinMount(character, mount);
        }

        internal static void LeaveRide(Character character)
        {
            if (character.Mount == null) return;
            // A character may leave only if it is recorded as this mount's passenger.
            if (character.Mount.Passenger != character) return;

            MoverService.LeaveMount(character);
        }
    }
}
