/*
 * Holds a guild's academy, which points back to its Guild and to a master GuildMember. It keeps
 * its own trainee list, separate from the guild's members.
 */
using System;
using REDLib.Collections;

namespace REDLib.Guild
{
    /// <summary>A guild's academy (its trainees), keyed by the guild.</summary>
    public class GuildAcademy
    {
        public Guild Guild { get; set; }
        public GuildMember Master { get; set; }
        public ushort MaxMembers { get; set; }
        public int Rank { get; set; }
        public int Points { get; set; }
        public DateTime BuffEndDate { get; set; }
        public DateTime NoticeDate { get; set; }
        public string Notice { get; set; }
        public string Intro { get; set; }
        /// <summary>
        /// Each entry is a GuildAcademyMember, and each entry's GuildAcademy property can point
        /// back to this academy.
        /// </summary>
        public FastList<GuildAcademyMember> Members { get; } = new FastList<GuildAcademyMember>();
    }
}
