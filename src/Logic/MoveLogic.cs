/*
 * Passes client movement requests to the character's AI after clearing its emoticon. Move skips a
 * dead character and may cancel an open trade first.
 */
using REDLib.Debugging;
using REDLib.GameObjects;
using REDLib.GameObjects.Characters;
using REDLib.Mathematics;

namespace ZoneServer.Logic
{
    internal static class MoveLogic
    {
        internal static void Move(Character character, Vector2 From, Vector2 To, MoveState State)
        {
            character.ResetEmoticon();

            if (character.IsDead)
            {
                Log.Warn($"A dead object (somehow) managed to attempt to move. [handle: {character.Handle}]");
                return;
            }
            // The distance is the straight-line gap between From and To. For example, (0,0) to
            // (60,50) is about 78 units, so the trade is cancelled.
            if (character.IsTrading && Vector2.Distance(From, To) > 75) TradeLogic.CancelTrade(character);

            character.AI?.SetIsWalking(State == MoveState.Walking);
            character.AI?.MoveTo(From, To);
        }

        internal static void Stop(Character character, Vector2 Location)
        {
            character.ResetEmoticon();
            character.AI?.StopMovement(Location);
        }
    }
}
