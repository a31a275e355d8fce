using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// The separator of a delimited text file: a usual separator, or custom characters kept as a
    /// hex string ("2C 3B" for a comma and a semicolon).
    /// </summary>
    internal sealed class TextSeparator : IXmlPersistable
    {
        public TextSeparatorType SeparatorType { get; set; }

        public string CustomSeparator { get; set; } = string.Empty;

        /// <summary>
        /// The text that separates values: empty for 次数, and for Custom with no characters. Custom
        /// characters separate as one sequence, in their order.
        /// </summary>
        public string GetSeparatorString()
        {
            switch (SeparatorType)
            {
                case TextSeparatorType.Comma: return ",";
                case TextSeparatorType.Semicolon: return ";";
                case TextSeparatorType.Tab: return "\t";
                case TextSeparatorType.Space: return " ";
                case TextSeparatorType.Pipe: return "|";
                case TextSeparatorType.Custom: return new string(HexStringToChars(CustomSeparator));
                default: return string.Empty;
            }
        }

        public static string CharToHexString(char value)
        {
            return ((int)value).ToString("X2");
        }

        public static string CharsToHexString(char[] chars)
        {
            return string.Join(" ", chars.Select(CharToHexString));
        }

        public static char[] HexStringToChars(string value)
        {
            return (value ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(hex => (char)int.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>
        /// A missing element keeps the current values.
        /// </summary>
        public void Read(XElement element)
        {
            if (element == null)
            {
                return;
            }
            SeparatorType = element.GetXAttributeEnumValue("Type", SeparatorType);
            CustomSeparator = element.GetXAttributeValue("Custom", true, false);
        }

        public XElement Save(string name)
        {
            return new XElement(name, new XAttribute("Type", SeparatorType), new XAttribute("Custom", CustomSeparator));
        }

        public TextSeparator Clone()
        {
            return (TextSeparator)MemberwiseClone();
        }
    }
}
