/*
 * Measures time since the clock started when the class was first used, not the time of day.
 */
using System;
using System.Diagnostics;

namespace REDLib.Platform
{
    /// <summary>The server's monotonic clock.</summary>
    public static class Time
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        public static long Milliseconds() => Clock.ElapsedMilliseconds;

        /// <summary>
        /// Whole seconds, truncated, so 1999 ms gives 1.
        /// </summary>
        public static long Seconds() => Clock.ElapsedMilliseconds / 1000;
    }
}
