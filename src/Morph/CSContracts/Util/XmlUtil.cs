/*
 * Extension methods on XElement read attributes and child elements as string, int, bool, enum or
 * DateTime. The typed readers pass the raw text to private parsers that fall back to the default
 * when parsing fails. A missing attribute or element gives null text, so missing and malformed
 * values behave alike. AddStringElementIfNotEmpty writes the other way and leaves empty strings
 * out.
 */
using System;
using System.Globalization;
using System.Xml.Linq;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// Reads typed values from XML attributes and child elements, with a default for what is
    /// missing or cannot be parsed.
    /// </summary>
    internal static class XmlUtil
    {
        /// <summary>
        /// A missing attribute gives an empty string, or null when emptyIfMissing is false.
        /// </summary>
        public static string GetXAttributeValue(this XElement element, string name, bool emptyIfMissing, bool trim)
        {
            XAttribute attribute = element.Attribute(name);
            if (attribute == null)
            {
                return emptyIfMissing ? string.Empty : null;
            }
            // A present but empty attribute gives an empty string whichever way emptyIfMissing is
            // set.
            return trim ? attribute.Value.Trim() : attribute.Value;
        }

        public static int GetXAttributeIntValue(this XElement element, string name, int defaultValue)
        {
            // The null-conditional gives null for a missing attribute, TryParse fails on null, and
            // the default is returned.
            return ParseInt(element.Attribute(name)?.Value, defaultValue);
        }

        public static bool GetXAttributeBoolValue(this XElement element, string name, bool defaultValue)
        {
            return ParseBool(element.Attribute(name)?.Value, defaultValue);
        }

        public static T GetXAttributeEnumValue<T>(this XElement element, string name, T defaultValue) where T : struct
        {
            return ParseEnum(element.Attribute(name)?.Value, defaultValue);
        }

        public static string GetXElementValue(this XElement element, string name, string defaultValue)
        {
            XElement child = element.Element(name);
            // XElement.Value joins all descendant text. An element that is present but empty gives
            // "", not the default.
            return child == null ? defaultValue : child.Value;
        }

        public static int GetXElementIntValue(this XElement element, string name, int defaultValue)
        {
            return ParseInt(element.Element(name)?.Value, defaultValue);
        }

        public static bool GetXElementBoolValue(this XElement element, string name, bool defaultValue)
        {
            return ParseBool(element.Element(name)?.Value, defaultValue);
        }

        public static T GetXElementEnumValue<T>(this XElement element, string name, T defaultValue) where T : struct
        {
            return ParseEnum(element.Element(name)?.Value, defaultValue);
        }

        public static DateTime GetXElementDateTimeValue(this XElement element, string name, DateTime defaultValue)
        {
            // The default here is never null, so Value always has something to return.
            return GetXElementNullableDateTimeValue(element, name, defaultValue).Value;
        }

        /// <summary>
        /// Reads the XML form of a date and time, as an XElement made from a DateTime writes it.
        /// </summary>
        public static DateTime? GetXElementNullableDateTimeValue(this XElement element, string name, DateTime? defaultValue)
        {
            XElement child = element.Element(name);
            DateTime value;
            // RoundtripKind keeps the kind: a trailing "Z" gives Utc, an offset gives Local, and
            // no zone gives Unspecified.
            if (child != null && DateTime.TryParse(child.Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out value))
            {
                return value;
            }
            return defaultValue;
        }

        public static void AddStringElementIfNotEmpty(this XElement element, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // Null and empty values are both skipped, so a later GetXElementValue returns its
                // default for them.
                element.Add(new XElement(name, value));
            }
        }

        private static int ParseInt(string text, int defaultValue)
        {
            int value;
            // NumberStyles.Integer with the invariant culture allows surrounding white space and a
            // leading sign but no group separators. "1,000", or a value beyond the range of int,
            // gives the default.
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        private static bool ParseBool(string text, bool defaultValue)
        {
            bool value;
            // bool.TryParse takes "true" or "false" in any case, with surrounding white space, but
            // not "1" or "yes".
            return bool.TryParse(text, out value) ? value : defaultValue;
        }

        private static T ParseEnum<T>(string text, T defaultValue) where T : struct
        {
            T value;
            // Enum.TryParse is case-sensitive here. It also accepts numeric text and
            // comma-separated names, so "7" gives the value 7 even when no member has it.
            return Enum.TryParse(text, out value) ? value : defaultValue;
        }
    }
}
