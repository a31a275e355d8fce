/*
 * Builds the figures of one column in a single pass over its cells: each cell is tallied by value,
 * its kind is counted, and numbers and text lengths are collected so their ranges can be worked
 * out after the pass. Only the static Calculate fills a profile, and the setters are private, so a
 * profile does not change once returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Morph.FSContracts
{
    /// <summary>
    /// The figures of one column: how its values are spread, the kinds of its cells, and the range
    /// of its numbers and of the lengths of its texts (0 where there are none).
    /// </summary>
    internal sealed class ColumnProfile
    {
        /// <summary>
        /// The number of values that occur only once.
        /// </summary>
        public int UniqueCount { get; private set; }

        /// <summary>
        /// How often the most frequent value occurs.
        /// </summary>
        public int MaxCount { get; private set; }

        /// <summary>
        /// Not counted in the loop; set afterwards from how many text lengths were collected.
        /// </summary>
        public int TextCount { get; private set; }

        public int NumCount { get; private set; }

        public int IntegerCount { get; private set; }

        /// <summary>
        /// Set as NumCount minus IntegerCount, so the two always add up to NumCount.
        /// </summary>
        public int NonIntegerCount { get; private set; }

        public int DateCount { get; private set; }

        public int DateTimeCount { get; private set; }

        /// <summary>
        /// The number of empty cells.
        /// </summary>
        public int NullCount { get; private set; }

        public int ErrorCount { get; private set; }

        public decimal MinNumber { get; private set; }

        public decimal MaxNumber { get; private set; }

        public decimal NumSum { get; private set; }

        /// <summary>
        /// Decimal division: numbers 1, 2 and 4 give 7 / 3 = 2.333…
        /// </summary>
        public decimal NumAvg { get; private set; }

        public int MinTextLength { get; private set; }

        public int MaxTextLength { get; private set; }

        public static ColumnProfile Calculate(Column column, CancellationToken cancellationToken)
        {
            ColumnProfile profile = new ColumnProfile();
            // Every cell is tallied here, empty and error cells included, so UniqueCount and
            // MaxCount cover all kinds.
            Dictionary<Cell, int> counts = new Dictionary<Cell, int>();
            List<decimal> numbers = new List<decimal>();
            List<int> textLengths = new List<int>();

            for (int row = 0; row < column.Length; row++)
            {
                // Checked once per row; the OperationCanceledException thrown here is what stops
                // FullTableProfileCalculator.
                cancellationToken.ThrowIfCancellationRequested();
                Cell cell = column[row];
                int count;
                // A missing key leaves count at 0, so a value's first occurrence stores 1.
                counts.TryGetValue(cell, out count);
                counts[cell] = count + 1;

                switch (cell.Type)
                {
                    case CellType.Empty: profile.NullCount++; break;
                    case CellType.Error: profile.ErrorCount++; break;
                    case CellType.Date: profile.DateCount++; break;
                    case CellType.DateTime: profile.DateTimeCount++; break;
                    case CellType.Text: textLengths.Add(cell.Text.Length); break;
                    case CellType.Number: numbers.Add(cell.Number); break;
                }
            }

            // Values A, A, B and one empty cell give counts 2, 1, 1, so UniqueCount is 2 and
            // MaxCount is 2.
            profile.UniqueCount = counts.Values.Count(count => count == 1);
            // Max throws on an empty sequence, so a column with no rows gets 0.
            profile.MaxCount = counts.Count == 0 ? 0 : counts.Values.Max();
            profile.TextCount = textLengths.Count;
            profile.NumCount = numbers.Count;
            // A number counts as an integer when truncating does not change it: 3.0 does, 2.5 does
            // not.
            profile.IntegerCount = numbers.Count(number => decimal.Truncate(number) == number);
            profile.NonIntegerCount = profile.NumCount - profile.IntegerCount;
            // Min, Max and the average need at least one number; without any, the number figures
            // stay 0.
            if (numbers.Count > 0)
            {
                profile.MinNumber = numbers.Min();
                profile.MaxNumber = numbers.Max();
                profile.NumSum = numbers.Sum();
                profile.NumAvg = profile.NumSum / numbers.Count;
            }
            if (textLengths.Count > 0)
            {
                profile.MinTextLength = textLengths.Min();
                profile.MaxTextLength = textLengths.Max();
            }
            return profile;
        }
    }
}
