using System;

namespace Morph.CSContracts.Util
{
    internal static class NumberUtil
    {
        /// <summary>
        /// Whether the value lies between min and max, each bound included unless said otherwise.
        /// </summary>
        public static bool IsBetween<T>(this T value, T min, T max, bool includeMin = true, bool includeMax = true) where T : IComparable<T>
        {
            int fromMin = value.CompareTo(min);
            int toMax = value.CompareTo(max);
            return (includeMin ? fromMin >= 0 : fromMin > 0) && (includeMax ? toMax <= 0 : toMax < 0);
        }

        /// <summary>
        /// Moves the value into the range from min to max.
        /// </summary>
        public static void MakeBetween<T>(ref T value, T min, T max) where T : IComparable<T>
        {
            if (value.CompareTo(min) < 0)
            {
                value = min;
            }
            else if (value.CompareTo(max) > 0)
            {
                value = max;
            }
        }

        public static bool IsWholeNumber(double value)
        {
            return Math.Floor(value) == value;
        }
    }
}
