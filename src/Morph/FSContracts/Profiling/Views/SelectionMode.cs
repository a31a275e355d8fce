using System;
using System.Linq;

namespace Morph.FSContracts.Profiling.Views
{
    /// <summary>
    /// A change to the pending selection of a field view.
    /// </summary>
    internal sealed class SelectionMode
    {
        private SelectionMode(Action<ProfileFieldView> apply)
        {
            ApplyTo = apply;
        }

        internal Action<ProfileFieldView> ApplyTo { get; private set; }

        public static SelectionMode UnselectAll { get; } = new SelectionMode(view => view.SetSelection(new Cell[0]));

        /// <summary>
        /// Every value shown (those that pass the text filter).
        /// </summary>
        public static SelectionMode All { get; } = new SelectionMode(view => view.SetSelection(view.VisibleLines.Select(line => line.Value)));

        /// <summary>
        /// The values shown that occur in the rows the other views let through.
        /// </summary>
        public static SelectionMode Possible { get; } = new SelectionMode(view => view.SetSelection(view.VisibleLines.Where(line => line.Count > 0).Select(line => line.Value)));

        /// <summary>
        /// The values shown that the other views filter out.
        /// </summary>
        public static SelectionMode Excluded { get; } = new SelectionMode(view => view.SetSelection(view.VisibleLines.Where(line => line.Count == 0).Select(line => line.Value)));

        /// <summary>
        /// Adds the values of these lines.
        /// </summary>
        public static SelectionMode NewRows(int[] rows)
        {
            return new SelectionMode(view => view.SetSelected(rows.Select(row => view.GetLine(row).Value), true));
        }

        public static SelectionMode NewRow(int row, bool selected)
        {
            return new SelectionMode(view => view.SetSelected(new[] { view.GetLine(row).Value }, selected));
        }

        /// <summary>
        /// The values of the whole column that a column statistic stands for.
        /// </summary>
        public static SelectionMode NewTableMetadataSelection(TableMetadataSelection selection, TableMetadataSelectionMode mode)
        {
            return new SelectionMode(view => view.SetSelection(selection.Select(view.AllLines, mode).Select(line => line.Value)));
        }
    }

    /// <summary>
    /// Selects or unselects the value of a cell of the filtered dataset in its column's view.
    /// </summary>
    internal sealed class DatasetSelectionMode
    {
        private DatasetSelectionMode(int row, int column, bool selected)
        {
            Row = row;
            Column = column;
            Selected = selected;
        }

        public int Row { get; private set; }

        public int Column { get; private set; }

        public bool Selected { get; private set; }

        public static DatasetSelectionMode NewSelect(int row, int column)
        {
            return new DatasetSelectionMode(row, column, true);
        }

        public static DatasetSelectionMode NewUnselect(int row, int column)
        {
            return new DatasetSelectionMode(row, column, false);
        }
    }
}
