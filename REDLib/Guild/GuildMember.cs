/*
 * Holds one guild member's stored record, with name, class, level, map and last login kept as
 * plain values. Guild.ToMembers treats a member as online only when Character is set.
 */
using System;
using REDLib.GameObjects.Characters;

namespace REDLib.Guild
{
    public class GuildMember
    {
        public int CharNo { get; set; }
        public DateTime JoinDate { get; set; }
        public GuildMemberGrade Grade { get; set; }
        public int Flags { get; set; }
        public ushort EXPRatio { get; set; }
        public string Intro { get; set; }
        public string Name { get; set; }
        public CharacterClass Class { get; set; }
        public byte Level { get; set; }
        public string MapIndx { get; set; }
        public DateTime LastLogin { get; set; }
        /// <summary>
        /// Back-link to the guild whose Members list holds this entry.
        /// </summary>
        public Guild Guild { get; set; }
        /// <summary>The member's character while it is logged in on this zone, else null.</summary>
        public Character Character { get; set; }
    }
}
