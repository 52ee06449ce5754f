/*
 * Holds a character's four progress counters for one title kind, one per element, in a fixed-size
 * array. Reads outside 0..3 return 0 and writes there are ignored. Adding creates a new object and
 * leaves the old one unchanged.
 */
namespace REDLib.CharacterTitles
{
    /// <summary>A character's four progress values of one title kind (p_Char_SetTitle nValue0..3), one per element.</summary>
    public class CharacterTitleValues
    {
        public const int Count = 4;

        public long[] Values { get; } = new long[Count];

        public CharacterTitleValues(long value) : this(value, value, value, value) { }

        public CharacterTitleValues(long value0, long value1, long value2, long value3)
        {
            Values[0] = value0;
            Values[1] = value1;
            Values[2] = value2;
            Values[3] = value3;
        }

        /// <summary>The value of one element; 0 outside 0..3.</summary>
        public long this[int index]
        {
            get => index >= 0 && index < Count ? Values[index] : 0;
            set
            {
                if (index >= 0 && index < Count)
                    Values[index] = value;
            }
        }

        public static CharacterTitleValues operator +(CharacterTitleValues values, long amount)
        {
            // A null operand counts as four zeros, so adding to a missing entry starts from 0;
            // e.g. null + 1 gives {1,1,1,1}.
            var v = values?.Values ?? new long[Count];
            return new CharacterTitleValues(v[0] + amount, v[1] + amount, v[2] + amount, v[3] + amount);
        }

        /// <summary>
        /// ++ returns a new instance built by +, so values++ rebinds the variable while other
        /// references keep the old counts.
        /// </summary>
        public static CharacterTitleValues operator ++(CharacterTitleValues values) => values + 1;
    }
}
