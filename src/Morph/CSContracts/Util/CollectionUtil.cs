using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Morph.CSContracts.Util
{
    internal static class CollectionUtil
    {
        public static bool IsListNullOrEmpty(this IList list)
        {
            return list == null || list.Count == 0;
        }

        public static bool IsEnumerableNullOrEmpty(this IEnumerable items)
        {
            return items == null || !items.GetEnumerator().MoveNext();
        }

        /// <summary>
        /// Whether both hold the same strings, whatever their order and repeats.
        /// </summary>
        public static bool AreSetsEqual(StringCollection first, StringCollection second)
        {
            return new HashSet<string>(first).SetEquals(second);
        }

        /// <summary>
        /// The numbers from first to last (both included) in steps of step.
        /// </summary>
        public static List<int> IntList(int first, int last, int step)
        {
            List<int> list = new List<int>();
            for (int i = first; i <= last; i += step)
            {
                list.Add(i);
            }
            return list;
        }
    }

    internal static class CollectionHelper
    {
        public static bool HasItems<T>(IList<T> list)
        {
            return list != null && list.Count > 0;
        }
    }
}
