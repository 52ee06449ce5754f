using REDLib.GameObjects;
using REDLib.GameObjects.Characters;

namespace REDLib.Networking.Messages.Structures.Party
{
    /// <summary>A member of a party, online (with its character) or not.</summary>
    public class PartyMember
    {
        public string Name { get; set; }
        public byte Level { get; set; }
        public CharacterClass Class { get; set; }

        public REDLib.Party.Party Party { get; set; }

        /// <summary>The member's character while it is online in this zone, else null.</summary>
        public Character Character { get; set; }
        /// <summary>
        /// Online means present in this zone with a character; a member elsewhere or logged out has
        /// none.
        /// </summary>
        public bool IsOnline => Character != null;

        /// <summary>
        /// May be null; PROTO_NC_PARTY_MEMBERLOCATION_CMD then sends 0, 0.
        /// </summary>
        public Position Position { get; set; }

        public int CurrentHP { get; set; }
        public int CurrentSP { get; set; }
        public int CurrentLP { get; set; }
        public int CurrentMaxHP { get; set; }
        public int CurrentMaxSP { get; set; }
        public int CurrentMaxLP { get; set; }

        public PartyMember(string name, byte level, byte classID)
        {
            Name = name;
            Level = level;
            // The class ID is cast without a range check, so an unknown value is kept as its
            // number.
            Class = (CharacterClass)classID;
        }
    }
}
