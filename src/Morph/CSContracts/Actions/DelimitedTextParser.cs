using System.Collections.Generic;
using System.Text;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Splits delimited text into records of values. A value that starts with a quote is quoted
    /// (unless quoting is ignored): it may hold the separator and line breaks, and a doubled quote
    /// stands for one quote.
    /// </summary>
    internal sealed class DelimitedTextParser
    {
        private readonly string text;
        private readonly string separator;
        private readonly bool ignoreQuoting;
        private int position;

        public DelimitedTextParser(string text, string separator, bool ignoreQuoting)
        {
            this.text = text;
            this.separator = separator;
            this.ignoreQuoting = ignoreQuoting;
        }

        /// <summary>
        /// Whether the last record ended inside a quoted value (at the end of the text).
        /// </summary>
        public bool HasUnclosedQuote { get; private set; }

        /// <summary>
        /// Passes over lines as they stand, quotes or not.
        /// </summary>
        public void SkipLines(int count)
        {
            for (int i = 0; i < count && position < text.Length; i++)
            {
                while (position < text.Length && !IsLineBreak(text[position]))
                {
                    position++;
                }
                SkipLineBreak();
            }
        }

        /// <summary>
        /// The values of the next record, or null at the end of the text.
        /// </summary>
        public List<string> ReadRecord()
        {
            if (position >= text.Length)
            {
                return null;
            }

            List<string> values = new List<string>();
            StringBuilder value = new StringBuilder();
            bool quoted = false;
            bool atValueStart = true;
            HasUnclosedQuote = false;

            while (position < text.Length)
            {
                char c = text[position];
                if (quoted)
                {
                    position++;
                    if (c != '"')
                    {
                        value.Append(c);
                    }
                    else if (position < text.Length && text[position] == '"')
                    {
                        value.Append('"');
                        position++;
                    }
                    else
                    {
                        quoted = false;
                    }
                }
                else if (c == '"' && atValueStart && !ignoreQuoting)
                {
                    quoted = true;
                    atValueStart = false;
                    position++;
                }
                else if (IsLineBreak(c))
                {
                    SkipLineBreak();
                    break;
                }
                else if (separator.Length > 0 && string.CompareOrdinal(text, position, separator, 0, separator.Length) == 0)
                {
                    values.Add(value.ToString());
                    value.Clear();
                    atValueStart = true;
                    position += separator.Length;
                }
                else
                {
                    value.Append(c);
                    atValueStart = false;
                    position++;
                }
            }

            HasUnclosedQuote = quoted;
            values.Add(value.ToString());
            return values;
        }

        private static bool IsLineBreak(char c)
        {
            return c == '\r' || c == '\n';
        }

        /// <summary>
        /// Passes over one line break: \r\n, \n or \r.
        /// </summary>
        private void SkipLineBreak()
        {
            if (position < text.Length && text[position] == '\r')
            {
                position++;
            }
            if (position < text.Length && text[position] == '\n')
            {
                position++;
            }
        }
    }
}
