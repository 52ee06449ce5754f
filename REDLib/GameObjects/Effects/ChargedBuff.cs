using System;
using REDLib.GameObjects.Characters;

namespace REDLib.GameObjects.Effects
{
    /// <summary>A charged effect a character has running, from its use date to its end date.</summary>
    public class ChargedBuff
    {
        public int Key { get; set; }
        public ushort ID { get; set; }
        public DateTime UseDate { get; set; }
        public DateTime EndDate { get; set; }
        public ChargedEffect Effect { get; set; }
        public Character Owner { get; set; }
    }
}
