/*
 * Holds one guild's record, its emblem, its optional academy and its member list; each GuildMember
 * can point back through its Guild property. ToMembers copies the list while holding a lock on
 * Members, then calls the action outside that lock. An action can therefore change the member list
 * without disturbing the loop, but members who join during the loop are not visited.
 */
using System;
using REDLib.Collections;

namespace REDLib.Guild
{
    /// <summary>A guild as the World database holds it, with its members and academy.</summary>
    public class Guild
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
        public ushort MaxMemberCount { get; set; }
        public long Money { get; set; }
        public GuildType Type { get; set; }
        public byte Grade { get; set; }
        public int Fame { get; set; }
        public ushort StoneLevel { get; set; }
        public long EXP { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime WarRequestDate { get; set; }
        public DateTime WarStartDate { get; set; }
        public DateTime WarEndDate { get; set; }
        public int EnemyNo { get; set; }
        /// <summary>
        /// EnemyNo and Enemy are separate properties, so setting one does not change the other.
        /// </summary>
        public Guild Enemy { get; set; }
        public int WarWinCount { get; set; }
        public int WarLoseCount { get; set; }
        public int WarDrawCount { get; set; }
        public GuildDismissStatus DismissStatus { get; set; }
        public DateTime DismissDate { get; set; }
        public DateTime NoticeDate { get; set; }
        public string NoticeAuthor { get; set; }
        public string Notice { get; set; }
        public string Intro { get; set; }
        /// <summary>
        /// A new guild starts with an emblem whose file and icon numbers are both 0.
        /// </summary>
        public GuildEmblem Emblem { get; set; } = new GuildEmblem();
        public GuildAcademy GuildAcademy { get; set; }
        public FastList<GuildMember> Members { get; } = new FastList<GuildMember>();

        /// <summary>The member whose grade is Master.</summary>
        public GuildMember Master => Members.Find(m => m != null && m.Grade == GuildMemberGrade.Master);

        /// <summary>Runs the action for every member that is online (has a Character).</summary>
        public void ToMembers(Action<GuildMember> action)
        {
            // The array is a snapshot taken under the lock on Members, which is the object other
            // code locks to change the list.
            GuildMember[] members;
            lock (Members)
                members = Members.ToArray();

            foreach (var member in members)
            {
                // Null entries and offline members are skipped, and if no member is online the
                // action never runs.
                if (member?.Character != null)
                    action(member);
            }
        }
    }
}
