/*
 * Ticks every battle controller, then expires magic fields. A field whose age since AddTime has
 * reached its KeepTime is taken off its map at once and collected. Collected fields are removed
 * from MagicFields after the scan, and the staging list is cleared for the next tick.
 */
using REDLib;
using REDLib.Collections;
using REDLib.Debugging;
using REDLib.GameObjects;
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.Battle;
using REDLib.Skills;
using ZoneServer.Controllers;
using ZoneServer.Services;
using Character = REDLib.GameObjects.Characters.Character;

namespace ZoneServer.Engines
{
    public class BattleEngine : IEngine
    {
        public static volatile FastList<BattleController> BattleControllers = new FastList<BattleController>();

        public static volatile FastList<MagicField> MagicFields = new FastList<MagicField>();
        /// <summary>
        /// Staging list, so that MagicFields is not changed while it is being scanned.
        /// </summary>
        private static volatile FastList<MagicField> MagicFieldsToRemove = new FastList<MagicField>();

        public void Main(long now)
        {
            for(int x = BattleControllers.UpperBound; x >=0; x--)
            {
                BattleController BattleController = BattleControllers[x];

                BattleController.Main(now);
            }

            for (int x = MagicFields.UpperBound; x >= 0; x--)
            {
                MagicField Field = MagicFields[x];

                // Example: AddTime 5000 and KeepTime 3000 expire the field on the first tick at or
                // after 8000.
                if (now - Field.AddTime >= Field.KeepTime)
                {
                    MagicFieldsToRemove.Add(Field);

                    // The field leaves its map during the scan. It leaves the engine's list only
                    // in the loop below.
                    MapService.Leave(Field);
                }
            }

            for (int x = MagicFieldsToRemove.UpperBound; x >= 0; x--)
            {
                MagicFields.Remove(MagicFieldsToRemove[x]);
            }

            MagicFieldsToRemove.Clear();
        }
    }
}
