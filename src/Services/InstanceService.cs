/*
 * Sends a character out of a map instance to a random regeneration point of the field's regen
 * city, either through a map link or by rewriting its stored location.
 */
using System.Linq;
using REDLib.GameObjects.Characters;
using REDLib.Threading;
using REDLib.World;

namespace ZoneServer.Services
{
    internal static class InstanceService
    {
        internal static void Kick(MapInstance instance, Character character, bool withLink = true)
        {
            // Nothing happens unless the character is in this instance and the field's SubFrom
            // parses as an integer.
            if (character.Position.Map != instance || !int.TryParse(instance.Map.Field.SubFrom, out var cityid))
                return;

            var region = character.Position.Map.Map.Field.Regens.Shuffle().FirstOrDefault();
            if (region == null)
                return;

            // Without the link, only map and position are set, facing 180, and a location save is
            // queued.
            if (withLink)
                LinkService.LinkTo(character, character.Position.Map.Map.Field.RegenCity, region.X, region.Y, 180, 0, 1, false);
            else
            {
                character.MapIndx = character.Position.Map.Map.Field.RegenCity;
                character.Position.X = region.X;
                character.Position.Y = region.Y;
                character.Position.D = 180;
                CharacterService.QueueSave(character, CharacterService.SaveLocation);
            }
        }
    }
}
