/*
 * Holds one strength row of an abstate: its strength number, sub state type, keep time and one
 * SpecialValue for each SubAbStateAction, under the property of the same name. The SpecialValue
 * properties are get-only and created with the object, so they are never null, and their contents
 * change in place rather than being replaced.
 */
using REDLib.Skills;

namespace REDLib.GameObjects.Effects
{
    /// <summary>One strength of an abstate (a SubAbState.shn row): its type, keep time in milliseconds and its actions.</summary>
    public class SubAbState
    {
        public ushort ID { get; set; }
        public string IndxName { get; set; }
        public int Strength { get; set; }
        /// <summary>
        /// GameObject.AddKeepTime compares this with the type it is given, and one matching row
        /// lengthens the whole abstate once.
        /// </summary>
        public SubStateType Type { get; set; }
        /// <summary>
        /// KeepTime is a uint while AbStateInstance.KeepTime is a long, so copying it over widens
        /// it without loss.
        /// </summary>
        public uint KeepTime { get; set; }

        // actions (SubAbStateAction without its SAA_ prefix)
        public SpecialValue TickHP { get; } = new SpecialValue();
        public SpecialValue TickSP { get; } = new SpecialValue();
        public SpecialValue TickInterval { get; } = new SpecialValue();
        public SpecialValue STR { get; } = new SpecialValue();
        public SpecialValue END { get; } = new SpecialValue();
        public SpecialValue DEX { get; } = new SpecialValue();
        public SpecialValue INT { get; } = new SpecialValue();
        public SpecialValue SPR { get; } = new SpecialValue();
        public SpecialValue MinDmg { get; } = new SpecialValue();
        public SpecialValue MaxDmg { get; } = new SpecialValue();
        public SpecialValue MinMDmg { get; } = new SpecialValue();
        public SpecialValue MaxMDmg { get; } = new SpecialValue();
        public SpecialValue Def { get; } = new SpecialValue();
        public SpecialValue MDef { get; } = new SpecialValue();
        public SpecialValue Aim { get; } = new SpecialValue();
        public SpecialValue Evasion { get; } = new SpecialValue();
        public SpecialValue MaxHP { get; } = new SpecialValue();
        public SpecialValue MaxSP { get; } = new SpecialValue();
        public SpecialValue WalkSpeed { get; } = new SpecialValue();
        public SpecialValue RunSpeed { get; } = new SpecialValue();
        public SpecialValue AttackSpeed { get; } = new SpecialValue();
    }
}
