using REDLib.Collections;

namespace REDLib.GameObjects.Characters
{
    /// <summary>What World/ChrCommon.txt holds for every character: its Common table (set by name) and the EXP of its StatTable.</summary>
    public class CharacterCommon
    {
        public int LevelLimit { get; set; }
        public int WalkSpeed { get; set; }
        public int RunSpeed { get; set; }
        public int AttackSpeed { get; set; }
        public int ShoutLevel { get; set; }
        public int LostExpLevel { get; set; }

        /// <summary>The EXP total at which a character of the level (the key) reaches the next level.</summary>
        public FastDictionary<byte, long> NextEXP { get; } = new FastDictionary<byte, long>();

        public FastDictionary<byte, long> EXPLostAtPVP { get; } = new FastDictionary<byte, long>();

        /// <summary>The EXP total needed to leave a level: 0 below level 1, long.MaxValue past the table's end (no next level).</summary>
        public long GetNextEXP(int level)
        {
            if (level <= 0)
            {
                return 0;
            }

            if (level > byte.MaxValue || !NextEXP.TryGetValue((byte)level, out var exp))
            {
                return long.MaxValue;
            }

            return exp;
        }
    }
}
