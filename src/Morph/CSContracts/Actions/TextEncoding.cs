using System.Text;
using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// The encoding of a text file, by type, or by code page number for TextEncodingType.CodePage.
    /// </summary>
    internal sealed class TextEncoding : IXmlPersistable
    {
        static TextEncoding()
        {
            // Makes the Windows code pages (1252 and the others) available.
            System.Text.Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public TextEncodingType EncodingType { get; set; }

        public int CodePage { get; set; } = 1252;

        /// <summary>
        /// Whether the encoding has a byte-order mark (Unicode preamble) to write.
        /// </summary>
        public bool CanWriteBom
        {
            get { return GetEncoding().GetPreamble().Length > 0; }
        }

        /// <summary>
        /// The encoding this stands for, with its byte-order mark.
        /// </summary>
        public System.Text.Encoding GetEncoding()
        {
            switch (EncodingType)
            {
                case TextEncodingType.Unicode: return System.Text.Encoding.Unicode;
                case TextEncodingType.BigEndianUnicode: return System.Text.Encoding.BigEndianUnicode;
                case TextEncodingType.UTF32: return System.Text.Encoding.UTF32;
                case TextEncodingType.ASCII: return System.Text.Encoding.ASCII;
                case TextEncodingType.CodePage: return System.Text.Encoding.GetEncoding(CodePage);
                default: return System.Text.Encoding.UTF8;
            }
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
            EncodingType = element.GetXAttributeEnumValue("Type", EncodingType);
            CodePage = element.GetXAttributeIntValue("CodePage", CodePage);
        }

        public XElement Save(string name)
        {
            return new XElement(name, new XAttribute("Type", EncodingType), new XAttribute("CodePage", CodePage));
        }

        public TextEncoding Clone()
        {
            return (TextEncoding)MemberwiseClone();
        }
    }
}
