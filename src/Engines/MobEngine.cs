/*
 * Handles death and respawn for mobs without a regen, then passes each active map's mob regens to
 * MobService.UpdateMobRegen. A free mob moves through stages. Ten seconds after KillTime, it is
 * taken off the map and marked CanRegen. On later ticks it is either disposed, if respawn is
 * disabled, or respawned ten seconds after its removal.
 */
using REDLib;
using REDLib.Collections;
using REDLib.GameObjects.Mobs;
using REDLib.World;
using ZoneServer.Services;

namespace ZoneServer.Engines
{
    public class MobEngine : IEngine
    {
        public const long RESPAWN_TIME_DEFAULT = 10 * 1000;

        public void Main(long now)
        {
            // Only mobs with no Regen are handled in this pass. Regen-bound mobs are left to
            // UpdateMobRegen below.
            FastList<MobInstance> FilteredMobs = MobService.ActiveMobs.Filter(mob => mob.Regen == null);
            {
                for (int x = FilteredMobs.UpperBound; x >= 0; x--)
                {
                    MobInstance Mob = FilteredMobs[x];

                    // Example: a mob killed at 0 is removed from the map on the first tick after
                    // 10000, say 10050. It respawns on the first tick at or after 20050.
                    if (Mob.IsDead && now - Mob.KillTime > RESPAWN_TIME_DEFAULT)
                    {
                        if (!Mob.CanRegen)
                        {
                            MobService.RemoveFromMap(Mob);

                            Mob.TimeOfRemoval = now;
                            Mob.CanRegen = true;
                        }
                        else if (!Mob.IsRespawnEnabled)
                        {
                            MobService.ActiveMobs.Remove(Mob);
                            Mob.Dispose();
                        }
                        else if(now - Mob.TimeOfRemoval >= RESPAWN_TIME_DEFAULT)
                        {
                            // Every mob in this list has a null Regen, so the last argument here
                            // is false.
                            MobService.Respawn(Mob, Mob.Position.Map, Mob.Regen, Mob.Regen != null);
                        }
                    }
                }
            }

            for (int x = MapService.ActiveMaps.UpperBound; x >= 0; x--)
            {
                MapInstance Map = MapService.ActiveMaps[x];

                for (int y = Map.MobRegens.UpperBound; y >= 0; y--)
                {
                    MobService.UpdateMobRegen(Map.MobRegens[y], now, Map);
                }
            }
        }
    }
}
