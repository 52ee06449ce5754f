namespace REDLib.GameObjects
{
    /// <summary>Two values read as one (a SHN column of two u32).</summary>
    public class Pair<TFirst, TSecond>
    {
        public TFirst First { get; set; }
        public TSecond Second { get; set; }

        public Pair() { }

        public Pair(TFirst first, TSecond second)
        {
            First = first;
            Second = second;
        }
    }
}
