using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.FSContracts.Profiling.Views
{
    /// <summary>
    /// The values of a column that a column statistic stands for, such as its empty values or its
    /// largest number.
    /// </summary>
    internal sealed class TableMetadataSelection
    {
        private readonly Func<List<ProfileLine>, Func<ProfileLine, bool>> matcher;

        private TableMetadataSelection(Func<List<ProfileLine>, Func<ProfileLine, bool>> matcher)
        {
            this.matcher = matcher;
        }

        private TableMetadataSelection(Func<Cell, bool> matches)
            : this(lines => line => matches(line.Value))
        {
        }

        /// <summary>
        /// The values that occur once in the whole column.
        /// </summary>
        public static TableMetadataSelection Distinct { get; } = new TableMetadataSelection(lines => line => line.TotalCount == 1);

        /// <summary>
        /// The values that occur most often in the whole column.
        /// </summary>
        public static TableMetadataSelection AllUnique { get; } = new TableMetadataSelection(lines => Extreme(lines, line => true, line => line.TotalCount, true));

        public static TableMetadataSelection Empty { get; } = new TableMetadataSelection(cell => cell.Type == CellType.Empty);

        public static TableMetadataSelection Error { get; } = new TableMetadataSelection(cell => cell.Type == CellType.Error);

        public static TableMetadataSelection Text { get; } = new TableMetadataSelection(cell => cell.Type == CellType.Text);

        public static TableMetadataSelection Number { get; } = new TableMetadataSelection(cell => cell.Type == CellType.Number);

        public static TableMetadataSelection Integer { get; } = new TableMetadataSelection(cell => cell.IsInteger);

        public static TableMetadataSelection NonInteger { get; } = new TableMetadataSelection(cell => cell.Type == CellType.Number && !cell.IsInteger);

        public static TableMetadataSelection MaxNumber { get; } = new TableMetadataSelection(lines => Extreme(lines, IsNumber, line => line.Value.Number, true));

        public static TableMetadataSelection MinNumber { get; } = new TableMetadataSelection(lines => Extreme(lines, IsNumber, line => line.Value.Number, false));

        public static TableMetadataSelection MaxTxtLength { get; } = new TableMetadataSelection(lines => Extreme(lines, IsText, line => line.Value.Text.Length, true));

        public static TableMetadataSelection MinTxtLength { get; } = new TableMetadataSelection(lines => Extreme(lines, IsText, line => line.Value.Text.Length, false));

        /// <summary>
        /// The lines that match, or with Inverted those that do not.
        /// </summary>
        public IEnumerable<ProfileLine> Select(List<ProfileLine> lines, TableMetadataSelectionMode mode)
        {
            Func<ProfileLine, bool> matches = matcher(lines);
            return lines.Where(line => matches(line) == (mode == TableMetadataSelectionMode.Direct));
        }

        private static bool IsNumber(ProfileLine line)
        {
            return line.Value.Type == CellType.Number;
        }

        private static bool IsText(ProfileLine line)
        {
            return line.Value.Type == CellType.Text;
        }

        /// <summary>
        /// Matches the lines of the kind given whose key is the largest (or smallest) of that kind.
        /// </summary>
        private static Func<ProfileLine, bool> Extreme<T>(List<ProfileLine> lines, Func<ProfileLine, bool> kind, Func<ProfileLine, T> key, bool largest)
        {
            List<T> keys = lines.Where(kind).Select(key).ToList();
            if (keys.Count == 0)
            {
                return line => false;
            }
            T extreme = largest ? keys.Max() : keys.Min();
            return line => kind(line) && EqualityComparer<T>.Default.Equals(key(line), extreme);
        }
    }

    internal enum TableMetadataSelectionMode
    {
        Direct,
        Inverted
    }
}
