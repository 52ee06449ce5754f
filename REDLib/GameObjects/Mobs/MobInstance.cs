using System;
using REDLib.Collections;
using REDLib.GameObjects.Items;
using REDLib.Mathematics;

namespace REDLib.GameObjects.Mobs
{
    /// <summary>A mob standing on a map: its kind, where it spawned, its regen and what its AI is doing.</summary>
    public class MobInstance : GameObject, IDisposable
    {
        public MobInstance(Mob mob) : this(mob, GameObjectType.Mob)
        {
        }

        protected MobInstance(Mob mob, GameObjectType type) : base(type)
        {
            Mob = mob;
            Level = mob.Level;
            DetectRange = mob.DetectRange;
        }

        public Mob Mob { get; set; }
        public MobFlag Flag { get; set; }
        public MobState MobState { get; set; }

        public MobRegen Regen { get; set; }
        public Vector2 SpawnPoint { get; set; }
        public bool CanRegen { get; set; }
        public long TimeOfRemoval { get; set; }
        public bool IsAIEnabled { get; set; } = true;

        /// <summary>Whether a mob spawned without a regen comes back after it died (else it is removed for good).</summary>
        public bool IsRespawnEnabled { get; set; }

        public int DetectRange { get; set; }
        public bool IsReturningToRegen { get; set; }
        public bool IsRunningToTarget { get; set; }
        public bool IsChasing { get; set; }
        public bool IsEngageAborted { get; set; }

        public FastList<ItemInstance> ItemsToDrop { get; set; } = new FastList<ItemInstance>();

        public bool IsHPFull => Stats.CurrentHP >= Stats.CurrentMaxHP;

        /// <summary>The mobs in sight.</summary>
        public FastList<MobInstance> VisibleMobs
        {
            get
            {
                var mobs = new FastList<MobInstance>();
                var objects = VisibleObjects;
                if (objects == null)
                    return mobs;

                for (int i = 0; i < objects.Count; i++)
                {
                    if (objects[i] is MobInstance mob && objects[i].Type == GameObjectType.Mob)
                        mobs.Add(mob);
                }
                return mobs;
            }
        }

        /// <summary>Whether the given kind of killer may kill this mob (MobKillAble.shn; a mob without a row may be killed by anyone).</summary>
        public bool Killable(MobKillerIdentity identity) => Mob.KillAble == null || Mob.KillAble.Contains(identity);

        /// <summary>How near the mob must be to its target to use the skill (its auto attack when none is given).</summary>
        public int AttackRange(MobSkill skill)
        {
            if (skill == null)
                skill = Mob.Skills.Find(s => s.IsAutoAttack);
            if (skill == null)
                return 0;

            return skill.Range > 0 ? skill.Range : skill.ActiveSkill?.Range ?? 0;
        }

        /// <summary>The mob is gone for good: its AI stops, it leaves its regen and its handle is given back.</summary>
        public void Dispose()
        {
            if (Handle != 0)
            {
                GameObjectAllocator.Free(Type, Handle);
                Handle = 0;
            }

            (AI as IDisposable)?.Dispose();
            AI = null;
            Regen?.Mobs.Remove(this);
            Regen = null;
            Target = null;
            Killer = null;
            ItemsToDrop?.Clear();
            AbStates?.Clear();
            VisibleObjects?.Clear();
        }
    }
}
