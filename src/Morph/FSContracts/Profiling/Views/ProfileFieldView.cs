using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Morph.CSContracts.Util;

namespace Morph.FSContracts.Profiling.Views
{
    /// <summary>
    /// One value of a column and how often it occurs in the rows that the other views let through.
    /// </summary>
    internal sealed class ProfileLine
    {
        public ProfileLine(Cell value)
        {
            Value = value;
        }

        public Cell Value { get; private set; }

        public int Count { get; internal set; }

        /// <summary>
        /// How often the value occurs in the whole column.
        /// </summary>
        public int TotalCount { get; internal set; }
    }

    /// <summary>
    /// The values of one column with their counts, narrowed by a text filter and sorted; a pending
    /// selection of values is kept apart from the applied one, which filters the dataset's rows
    /// (an empty applied selection lets every row through).
    /// </summary>
    internal sealed class ProfileFieldView
    {
        private readonly Dictionary<Cell, ProfileLine> linesByValue = new Dictionary<Cell, ProfileLine>();
        private List<ProfileLine> lines;
        private string filterText = string.Empty;
        private SortSetting sortSetting;
        private HashSet<Cell> selection = new HashSet<Cell>();
        private HashSet<Cell> appliedSelection = new HashSet<Cell>();

        internal ProfileFieldView(Dataset dataset, int fieldIndex)
        {
            FieldIndex = fieldIndex;
            ColumnName = dataset.Fields[fieldIndex].Name;
            AllLines = new List<ProfileLine>();
            for (int row = 0; row < dataset.Length; row++)
            {
                Cell cell = dataset[fieldIndex, row];
                if (!linesByValue.ContainsKey(cell))
                {
                    linesByValue.Add(cell, new ProfileLine(cell));
                    AllLines.Add(linesByValue[cell]);
                }
                linesByValue[cell].TotalCount++;
            }
            lines = AllLines;
        }

        public string ColumnName { get; private set; }

        internal int FieldIndex { get; private set; }

        /// <summary>
        /// Every value of the column, in the order they first occur.
        /// </summary>
        internal List<ProfileLine> AllLines { get; private set; }

        internal IEnumerable<ProfileLine> VisibleLines
        {
            get { return lines; }
        }

        /// <summary>
        /// The number of lines shown.
        /// </summary>
        public int Length
        {
            get { return lines.Count; }
        }

        /// <summary>
        /// Whether no value occurs more than once.
        /// </summary>
        public bool IsUnique
        {
            get { return AllLines.All(line => line.Count <= 1); }
        }

        public bool HasAppliedSelection
        {
            get { return appliedSelection.Count > 0; }
        }

        public int AppliedSelectionCount
        {
            get { return appliedSelection.Count; }
        }

        public ProfileLine GetLine(int index)
        {
            return lines[index];
        }

        public bool IsSelected(int index)
        {
            return selection.Contains(lines[index].Value);
        }

        public bool HasChanges()
        {
            return !selection.SetEquals(appliedSelection);
        }

        public void Revert()
        {
            selection = new HashSet<Cell>(appliedSelection);
        }

        public List<Cell> GetAppliedSelectedCells()
        {
            return appliedSelection.ToList();
        }

        public bool AffectsFilteredDataset()
        {
            return HasAppliedSelection;
        }

        public void Select(SelectionMode mode, CancellationToken cancellationToken)
        {
            mode.ApplyTo(this);
        }

        /// <summary>
        /// Shows only the values whose text holds the filter text, in any case.
        /// </summary>
        public void Filter(string text, CancellationToken cancellationToken)
        {
            filterText = text ?? string.Empty;
            UpdateLines(cancellationToken);
        }

        public void Sort(SortSetting setting, CancellationToken cancellationToken)
        {
            sortSetting = setting;
            UpdateLines(cancellationToken);
        }

        internal void SetSelection(IEnumerable<Cell> cells)
        {
            selection = new HashSet<Cell>(cells);
        }

        internal void SetSelected(IEnumerable<Cell> cells, bool selected)
        {
            foreach (Cell cell in cells.ToList())
            {
                if (selected)
                {
                    selection.Add(cell);
                }
                else
                {
                    selection.Remove(cell);
                }
            }
        }

        internal void Apply()
        {
            appliedSelection = new HashSet<Cell>(selection);
        }

        /// <summary>
        /// Whether a row with this value passes the applied selection.
        /// </summary>
        internal bool Passes(Cell cell)
        {
            return appliedSelection.Count == 0 || appliedSelection.Contains(cell);
        }

        internal void ResetCounts()
        {
            foreach (ProfileLine line in AllLines)
            {
                line.Count = 0;
            }
        }

        internal void Count(Cell cell)
        {
            linesByValue[cell].Count++;
        }

        /// <summary>
        /// Filters and sorts the lines again; a sort is stable, so equal lines keep their order.
        /// </summary>
        internal void UpdateLines(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            IEnumerable<ProfileLine> shown = AllLines.Where(line => filterText.Length == 0 || StringUtil.StringContainsCaseInsensitive(line.Value.Text, filterText));
            if (sortSetting != null)
            {
                Comparer<ProfileLine> comparer = sortSetting.Field == SortField.Count
                    ? Comparer<ProfileLine>.Create((a, b) => a.Count.CompareTo(b.Count))
                    : Comparer<ProfileLine>.Create((a, b) => CompareValues(a.Value, b.Value));
                shown = sortSetting.Order == SortOrder.Asc ? shown.OrderBy(line => line, comparer) : shown.OrderByDescending(line => line, comparer);
            }
            lines = shown.ToList();
        }

        /// <summary>
        /// Orders values by kind (empty, text, number, date, error), then numbers by size, dates by
        /// time and texts alphabetically.
        /// </summary>
        private static int CompareValues(Cell a, Cell b)
        {
            int order = Rank(a).CompareTo(Rank(b));
            if (order != 0)
            {
                return order;
            }
            if (a.Type == CellType.Number)
            {
                return a.Number.CompareTo(b.Number);
            }
            if (a.Type == CellType.Date || a.Type == CellType.DateTime)
            {
                return a.Date.CompareTo(b.Date);
            }
            return string.Compare(a.Text, b.Text, StringComparison.CurrentCultureIgnoreCase);
        }

        private static int Rank(Cell cell)
        {
            return cell.Type == CellType.DateTime ? (int)CellType.Date : (int)cell.Type;
        }
    }
}
