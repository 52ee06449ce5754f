/*
 * Holds one kingdom quest's settings as settable properties, with no logic of its own: schedule
 * and repeats, level and player-count limits, entry demands, map, script, allowed classes and team
 * rules.
 */
using System;
using REDLib.Collections;
using REDLib.GameObjects.Characters;

namespace REDLib.KQ
{
    /// <summary>One row of KingdomQuest.shn: when and for whom a kingdom quest runs, on which map.</summary>
    public class KingdomQuest
    {
        public ushort ID { get; set; }
        public string Title { get; set; }
        /// <summary>Minutes.</summary>
        public ushort TimeLimit { get; set; }
        public DateTime StartTime { get; set; }
        public ushort StartWaitTime { get; set; }
        public byte NextStartMode { get; set; }
        public ushort NextStartDelay { get; set; }
        public byte RepeatMode { get; set; }
        public ushort RepeatCount { get; set; }
        public byte MinLevel { get; set; }
        public byte MaxLevel { get; set; }
        public ushort MinPlayerCount { get; set; }
        public ushort MaxPlayerCount { get; set; }
        public byte PlayerRepeatMode { get; set; }
        public ushort PlayerRepeatCount { get; set; }
        public byte PlayerRevivalMode { get; set; }
        public byte PlayerRevivalCount { get; set; }
        public ushort DemandQuest { get; set; }
        public ushort DemandItem { get; set; }
        public byte DemandMobKill { get; set; }
        /// <summary>
        /// Starts null until assigned.
        /// </summary>
        public KQMap Map { get; set; }
        public string ScriptName { get; set; }
        public uint DemandClass { get; set; }
        public KQGender DemandGender { get; set; }
        /// <summary>
        /// Starts as an empty list, so it is not null unless set to null.
        /// </summary>
        public FastList<CharacterClass> UseClasses { get; set; } = new FastList<CharacterClass>();
        /// <summary>
        /// Starts null until assigned.
        /// </summary>
        public KQTeamInfo KQTeam { get; set; }
    }
}
