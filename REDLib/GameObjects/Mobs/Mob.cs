/*
 * Holds the shared data of one mob or NPC kind, read from its tables. Each MobInstance on a map
 * points to one Mob and copies its Level and DetectRange into its own properties when it is built.
 * Later changes to those two values here therefore do not reach mobs already spawned.
 */
using REDLib.Collections;
using REDLib.GameObjects.Items;

namespace REDLib.GameObjects.Mobs
{
    /// <summary>A mob or NPC kind as MobInfo.shn, MobInfoServer.shn, MobWeapon.shn, MobChat.txt and ItemDropTable.txt describe it.</summary>
    public class Mob
    {
        public ushort ID { get; set; }
        public string IndxName { get; set; }
        public string Name { get; set; }
        public byte Level { get; set; }
        public GameObjectStats Stats { get; } = new GameObjectStats();
        public bool IsNPC { get; set; }
        public int Size { get; set; }
        public MobGradeType Grade { get; set; }
        public MobType Type { get; set; }
        public byte IsPlayerSide { get; set; }
        public int AbsoluteSize { get; set; }

        public bool HasServerInfo { get; set; }
        public EnemyDetectType DetectType { get; set; }
        /// <summary>
        /// When this is null, MobInstance.Killable lets any killer through; a list limits killers
        /// to the identities it contains.
        /// </summary>
        public FastList<MobKillerIdentity> KillAble { get; set; }
        public long EXP { get; set; }
        public ushort EXPRange { get; set; }
        public ushort DetectRange { get; set; }
        public int FollowDistance { get; set; }
        public ushort PeaceHPRecoveryDelay { get; set; }
        public ushort PeaceHPRecoveryAmount { get; set; }
        public bool ReturnToRegen { get; set; }
        public bool BroadcastDeath { get; set; }
        public ushort TurnSpeed { get; set; }
        public bool AllCanLoot { get; set; }

        /// <summary>
        /// MobInstance.AttackRange looks here for an auto attack when it is given no skill; with
        /// none found it returns range 0.
        /// </summary>
        public FastList<MobSkill> Skills { get; } = new FastList<MobSkill>();
        public FastDictionary<MobState, FastList<MobChat>> ChatMessages { get; } = new FastDictionary<MobState, FastList<MobChat>>();
        /// <summary>What the mob drops; an empty table for a mob that ItemDropTable.txt does not name.</summary>
        public ItemDropTable ItemDropTable { get; set; } = new ItemDropTable();
    }
}
