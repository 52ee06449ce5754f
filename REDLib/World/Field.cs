/*
 * Holds one map's field settings as plain properties: its kind, script, what players may do there,
 * the experience lost to mobs and to players, and the points players come back to life at. Nothing
 * here checks the values; other code fills and reads them.
 */
using System.Collections.Concurrent;
using REDLib.Collections;
using REDLib.Mathematics;

namespace REDLib.World
{
    /// <summary>A row of World/Field.txt (FieldList): what a map allows and where its players come back to life.</summary>
    public class Field
    {
        public string MapIDClient { get; set; }
        public string MapName { get; set; }
        public FieldMapType Type { get; set; }
        public string ScriptName { get; set; }
        public string SubFrom { get; set; }
        public byte ModeIDLv { get; set; }
        public byte ZoneNo { get; set; }
        public int ImmortalSeconds { get; set; }

        public bool IsSubLimit { get; set; }
        /// <summary>
        /// SubHandles is a concurrent queue, so several threads may add and take handles without a
        /// lock; it starts empty.
        /// </summary>
        public ConcurrentQueue<int> SubHandles { get; set; } = new ConcurrentQueue<int>();

        public bool CanAttackEnemyGuild { get; set; }
        public bool NeedParty { get; set; }
        public bool IsPKKQ { get; set; }
        public bool IsPVP { get; set; }
        public bool IsPartyBattle { get; set; }
        public bool LinkIN { get; set; }
        public bool LinkOUT { get; set; }
        public bool IsSystemMap { get; set; }
        public string RegenCity { get; set; }
        /// <summary>
        /// Regens has only a getter: points are added to the list it starts with, and the list
        /// itself is never replaced.
        /// </summary>
        public FastList<Vector2> Regens { get; } = new FastList<Vector2>();

        public bool CanRestart { get; set; }
        public bool CanTrade { get; set; }
        public bool CanMiniHouse { get; set; }
        public bool CanUseItem { get; set; }
        public bool CanUseSkill { get; set; }
        public bool CanChat { get; set; }
        public bool CanShout { get; set; }
        public bool CanBooth { get; set; }
        public bool CanProduce { get; set; }
        public bool CanRide { get; set; }
        public bool CanStone { get; set; }
        public bool CanParty { get; set; }

        public ushort ExpLossByMob { get; set; }
        public ushort ExpLossByPlayer { get; set; }
    }
}
