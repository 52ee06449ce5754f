/*
 * A plain data holder for one row of per-class, per-level base values; every field is a settable
 * int with no checks, so any field that is never set reads 0.
 */
namespace REDLib.GameObjects.Characters
{
    /// <summary>The base stats of one class at one level (a row of World/Param{Class}Server.txt).</summary>
    public class Parameters
    {
        public int STR { get; set; }
        public int END { get; set; }
        public int DEX { get; set; }
        public int INT { get; set; }
        public int SPR { get; set; }

        public int MaxHP { get; set; }
        public int MaxSP { get; set; }
        public int MaxLP { get; set; }

        /// <summary>
        /// Each stone value is its own int; nothing here ties a stone's restore amount, carry limit
        /// or price to MaxHP or MaxSP.
        /// </summary>
        public int HPStoneHealth { get; set; }
        public int MaxHPStones { get; set; }
        public int HPStonePrice { get; set; }
        public int SPStoneSpirit { get; set; }
        public int MaxSPStones { get; set; }
        public int SPStonePrice { get; set; }

        public int IllnessResistance { get; set; }
        public int DiseaseResistance { get; set; }
        public int CurseResistance { get; set; }
        public int StunResistance { get; set; }

        public int SkillPoints { get; set; }
    }
}
