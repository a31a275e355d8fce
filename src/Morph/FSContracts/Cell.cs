using System;
using System.Globalization;
using Morph.CSContracts;

namespace Morph.FSContracts
{
    /// <summary>
    /// The kind of value a cell holds.
    /// </summary>
    internal enum CellType
    {
        Empty,
        Text,
        Number,
        Date,
        DateTime,
        Error
    }

    /// <summary>
    /// One value of a dataset: its text as read and its kind, with the number or date it stands
    /// for. Cells are equal when their kind and text are.
    /// </summary>
    internal sealed class Cell : IEquatable<Cell>
    {
        public static readonly Cell Empty = new Cell(CellType.Empty, string.Empty, 0m, default(DateTime));

        private static readonly NumberFormatInfo DotFormat = new NumberFormatInfo() { NumberDecimalSeparator = "." };

        private static readonly NumberFormatInfo CommaFormat = new NumberFormatInfo() { NumberDecimalSeparator = "," };

        public Cell(CellType type, string text, decimal number, DateTime date)
        {
            Type = type;
            Text = text;
            Number = number;
            Date = date;
        }

        public CellType Type { get; private set; }

        public string Text { get; private set; }

        public decimal Number { get; private set; }

        public DateTime Date { get; private set; }

        public bool IsInteger
        {
            get { return Type == CellType.Number && decimal.Truncate(Number) == Number; }
        }

        /// <summary>
        /// Recognises an empty value, a number (written with the decimal separator given), a date,
        /// a date with a time, or else text.
        /// </summary>
        public static Cell Parse(string text, DecimalSeparator decimalSeparator)
        {
            if (text.Length == 0)
            {
                return Empty;
            }

            decimal number;
            if (decimal.TryParse(text, NumberStyles.Float, decimalSeparator == DecimalSeparator.Comma ? CommaFormat : DotFormat, out number))
            {
                return new Cell(CellType.Number, text, number, default(DateTime));
            }

            DateTime date;
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out date))
            {
                return new Cell(date.TimeOfDay == TimeSpan.Zero ? CellType.Date : CellType.DateTime, text, 0m, date);
            }

            return new Cell(CellType.Text, text, 0m, default(DateTime));
        }

        /// <summary>
        /// A value that could not be read as the file's layout says.
        /// </summary>
        public static Cell Error(string text)
        {
            return new Cell(CellType.Error, text, 0m, default(DateTime));
        }

        public bool Equals(Cell other)
        {
            return other != null && Type == other.Type && Text == other.Text;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Cell);
        }

        public override int GetHashCode()
        {
            return Text.GetHashCode();
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
