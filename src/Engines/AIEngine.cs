/*
 * Runs one AI tick per call. Character AI always runs, even when the IsAIEnabled switch is off,
 * because it comes before that check. After the check, mob AI runs only if both the mob's own flag
 * and, when it has one, its regen's flag allow it.
 */
using REDLib;
using REDLib.Collections;
using REDLib.GameObjects;
using ZoneServer.Services;

namespace ZoneServer.Engines
{
    public class AIEngine : IEngine
    {
        /// <summary>
        /// A single switch shared by the whole server. Turning it off stops only mob AI.
        /// </summary>
        public static bool IsAIEnabled = true;

        public void Main(long now)
        {
            for (int x = CharacterService.CharactersOnline.GetUpperBound(); x >= 0; x--)
            {
                CharacterService.CharactersOnline[x].AI?.Main(now);
            }

            if (!IsAIEnabled)
            {
                return;
            }

            for (int x = MobService.ActiveMobs.UpperBound; x >= 0; x--)
            {
                REDLib.GameObjects.Mobs.MobInstance Mob = MobService.ActiveMobs[x];

                if (Mob.IsAIEnabled)
                {
                    // A mob with no regen depends on its own flag alone. A mob tied to a regen
                    // also needs Regen.IsAIEnabled to be set.
                    if (Mob.Regen == null)
                    {
                        Mob.AI?.Main(now);
                    }
                    else if (Mob.Regen.IsAIEnabled)
                    {
                        Mob.AI?.Main(now);
                    }
                }
            }
        }
    }
}
