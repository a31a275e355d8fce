using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.CSContracts.Util
{
    internal static class StringUtil
    {
        private const string Ellipsis = "...";

        public static string RemoveIfEndsWith(string text, string end)
        {
            return text.EndsWith(end, StringComparison.Ordinal) ? text.Substring(0, text.Length - end.Length) : text;
        }

        /// <summary>
        /// Removes count characters from the start.
        /// </summary>
        public static string RemoveLeft(string text, int count)
        {
            return text.Length <= count ? string.Empty : text.Substring(count);
        }

        public static bool AreStringsEqualCaseInsensitive(string first, string second)
        {
            return string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
        }

        public static bool StringContainsCaseInsensitive(string text, string part)
        {
            return text != null && text.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static bool StringStartsWithCaseInsensitive(this string text, string start)
        {
            return text != null && text.StartsWith(start, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Each value that occurs more than once, once, in the order of its first occurrence.
        /// </summary>
        public static List<string> GetDuplicateStrings(IEnumerable<string> values, bool caseSensitive)
        {
            StringComparer comparer = caseSensitive ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase;
            return values.GroupBy(value => value, comparer).Where(group => group.Count() > 1).Select(group => group.Key).ToList();
        }

        public static string FormatStrings(List<string> values, string separator)
        {
            return string.Join(separator, values);
        }

        /// <summary>
        /// Cuts the text to maxLength characters, the last three of them an ellipsis.
        /// </summary>
        public static string AbbreviateWithEllipsis(string text, int maxLength)
        {
            if (text == null || text.Length <= maxLength)
            {
                return text;
            }
            return text.Substring(0, Math.Max(0, maxLength - Ellipsis.Length)) + Ellipsis;
        }

        /// <summary>
        /// The first line of the text, with an ellipsis when more lines follow.
        /// </summary>
        public static string AbbreviateMultilineTextWithEllipsis(string text)
        {
            if (text == null)
            {
                return text;
            }
            int end = text.IndexOfAny(new[] { '\r', '\n' });
            return end < 0 ? text : text.Substring(0, end) + Ellipsis;
        }

        /// <summary>
        /// The value in quotes, its quotes doubled, when it holds the separator, a quote or a line
        /// break; otherwise the value as it is.
        /// </summary>
        public static string QuoteIfNeeded(string value, string separator)
        {
            if ((separator.Length > 0 && value.Contains(separator)) || value.IndexOfAny(new[] { '"', '\r', '\n' }) >= 0)
            {
                return "\"" + value.Replace("\"", "\"\"") + "\"";
            }
            return value;
        }

        public static string InParentheses(string text)
        {
            return "(" + text + ")";
        }

        /// <summary>
        /// Puts a space in place of each line break.
        /// </summary>
        public static string RemoveNewLines(string text)
        {
            return text.Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ');
        }
    }
}
