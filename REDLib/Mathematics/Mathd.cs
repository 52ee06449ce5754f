/*
 * Random helpers over one shared Random, Rnd, plus MinMax, a holder for a lower and an upper bound
 * of separate types.
 */
using System;

namespace REDLib.Mathematics
{
    public static class Mathd
    {
        public static readonly Random Rnd = new Random();

        /// <summary>
        /// Maps NextDouble's [0, 1) onto [min, max): min 2, max 6 and a draw of 0.5 give 4.
        /// </summary>
        public static double Next(Random random, double min, double max) => min + random.NextDouble() * (max - min);

        /// <summary>True with the given chance in percent.</summary>
        public static bool Odds(double percent) => Rnd.NextDouble() * 100d < percent;

        /// <summary>
        /// As with Odds(double), 0 or less never hits and 100 or more always does.
        /// </summary>
        public static bool Odds(decimal percent) => Odds((double)percent);

        public static bool Odds(int percent) => Odds((double)percent);
    }

    public class MinMax<TMin, TMax>
    {
        public TMin Min { get; set; }
        public TMax Max { get; set; }

        public MinMax() { }

        public MinMax(TMin min, TMax max)
        {
            Min = min;
            Max = max;
        }
    }
}
