using System;
using System.Collections.Generic;
using REDLib.Collections;

namespace REDLib.Extensions
{
    public static class Extensions
    {
        /// <summary>Fills a Shine script text's {0}-style holes.</summary>
        public static string StdFormat(this string format, params object[] args) => string.Format(format, args);

        /// <summary>A direction in degrees as the client's byte (two degrees a step).</summary>
        public static byte ToDirectionByte(this double degrees) => (byte)((int)(((degrees % 360) + 360) % 360) / 2);

        public static FastList<T> ToFastList<T>(this IEnumerable<T> source) => new FastList<T>(source);

        public static bool IsBetween<T>(this T value, T min, T max) where T : IComparable
        {
            return value.CompareTo(min) >= 0 && value.CompareTo(max) <= 0;
        }
    }
}
