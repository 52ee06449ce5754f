using System;
using System.Threading;
using REDLib.Collections;
using REDLib.Networking.Messages.Structures.Party;

namespace REDLib.Party
{
    /// <summary>A party: its members, its master and who loots.</summary>
    public class Party
    {
        private static int LastID;

        public int ID { get; } = Interlocked.Increment(ref LastID);
        public FastList<PartyMember> Members { get; set; } = new FastList<PartyMember>();
        public PartyMember Master { get; set; }
        public PartyMember Looter { get; set; }

        /// <summary>Calls action for each member; the action may take members out of the party.</summary>
        public void ToMembers(Action<PartyMember> action)
        {
            var members = Members.ToArray();
            for (int i = 0; i < members.Length; i++)
                action(members[i]);
        }
    }
}
