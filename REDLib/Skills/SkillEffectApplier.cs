using System.Threading;

namespace REDLib.Skills
{
    /// <summary>Hands out the index that ties the messages of one skill cast together.</summary>
    public static class SkillEffectApplier
    {
        private static int lastIndex;

        /// <summary>The next cast index: 1..65535, then round again (0 is never given).</summary>
        public static ushort GetIndex()
        {
            while (true)
            {
                var index = (ushort)Interlocked.Increment(ref lastIndex);
                if (index != 0)
                    return index;
            }
        }
    }
}
