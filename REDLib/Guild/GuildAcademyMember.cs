/*
 * Holds one academy trainee's stored record. Besides the join data, it keeps its own name, level,
 * class, map and last login as plain values, separate from the live Character.
 */
using System;
using REDLib.GameObjects.Characters;

namespace REDLib.Guild
{
    public class GuildAcademyMember
    {
        public int CharNo { get; set; }
        public byte JoinLevel { get; set; }
        public DateTime JoinDate { get; set; }
        public GuildAcademyMemberGrade Grade { get; set; }
        public int ChatBanTime { get; set; }
        public string Name { get; set; }
        public byte Level { get; set; }
        public string MapIndx { get; set; }
        public DateTime LastLogin { get; set; }
        public CharacterClass Class { get; set; }
        /// <summary>
        /// Back-link to the academy whose Members list holds this entry.
        /// </summary>
        public GuildAcademy GuildAcademy { get; set; }
        /// <summary>The member's character while it is logged in on this zone, else null.</summary>
        public Character Character { get; set; }
    }
}
