using System;
using System.Linq;
using System.Net.Http;

namespace Morph.CSContracts.Util
{
    internal static class HelperUtil
    {
        public static void Swap<T>(ref T first, ref T second)
        {
            T temp = first;
            first = second;
            second = temp;
        }

        public static bool IsOneOf(object value, params object[] values)
        {
            return values.Contains(value);
        }

        /// <summary>
        /// The choice at the index.
        /// </summary>
        public static T Choose<T>(int index, params T[] choices)
        {
            return choices[index];
        }

        /// <summary>
        /// Searches the indexes from index to index + length - 1, whose items rise in order, for the
        /// value; compare(i, value) compares item i with the value. Gives the index of a match, or
        /// the bitwise complement of the index where the value would go, as Array.BinarySearch does.
        /// </summary>
        public static int BinarySearch<T>(int index, int length, T value, Func<int, T, int> compare)
        {
            int low = index;
            int high = index + length - 1;
            while (low <= high)
            {
                int middle = low + (high - low) / 2;
                int order = compare(middle, value);
                if (order == 0)
                {
                    return middle;
                }
                if (order < 0)
                {
                    low = middle + 1;
                }
                else
                {
                    high = middle - 1;
                }
            }
            return ~low;
        }

        /// <summary>
        /// Downloads the text at the address.
        /// </summary>
        public static string GetWebString(string url)
        {
            using (HttpClient client = new HttpClient())
            {
                return client.GetStringAsync(url).GetAwaiter().GetResult();
            }
        }
    }
}
