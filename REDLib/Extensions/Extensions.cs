using System;

namespace REDLib.Extensions
{
    public static class Extensions
    {
        /// <summary>Fills a Shine script text's {0}-style holes.</summary>
        public static string StdFormat(this string format, params object[] args) => string.Format(format, args);

        public static bool IsBetween<T>(this T value, T min, T max) where T : IComparable
        {
            return value.CompareTo(min) >= 0 && value.CompareTo(max) <= 0;
        }
    }
}
