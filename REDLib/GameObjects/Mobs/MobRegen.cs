using System;
using REDLib.Collections;
using REDLib.World;

namespace REDLib.GameObjects.Mobs
{
    /// <summary>A row of a map's MobRegen table: how many of a mob its group keeps alive, and how soon they come back (seconds).</summary>
    public class MobRegen : IDisposable
    {
        public MobRegenGroup Group { get; set; }
        public Mob Mob { get; set; }
        public byte MobCount { get; set; }
        public int MinRegenTime { get; set; }
        public int MaxRegenTime { get; set; }
        public bool ShouldRespawn { get; set; }
        public bool IsAIEnabled { get; set; }
        public bool HasSpawned { get; set; }
        public FastList<MobInstance> Mobs { get; } = new FastList<MobInstance>();

        /// <summary>A fresh regen of the same mobs in the same group, that has spawned nothing yet.</summary>
        public MobRegen Duplicate()
        {
            return new MobRegen
            {
                Group = Group,
                Mob = Mob,
                MobCount = MobCount,
                MinRegenTime = MinRegenTime,
                MaxRegenTime = MaxRegenTime,
                ShouldRespawn = ShouldRespawn,
                IsAIEnabled = IsAIEnabled
            };
        }

        /// <summary>Ends the regen: it spawns no more, and its mobs are left to be cleaned up as mobs without a regen.</summary>
        public void Dispose()
        {
            ShouldRespawn = false;

            for (int i = Mobs.UpperBound; i >= 0; i--)
            {
                var mob = Mobs[i];
                if (mob != null && mob.Regen == this)
                    mob.Regen = null;
            }

            Mobs.Clear();
        }
    }
}
