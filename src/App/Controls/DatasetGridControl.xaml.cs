/*
 * Wraps an inner DataGridControl named Grid so that it shows one dataset and forwards most
 * settings, handlers and queries straight to that grid. LoadDataset builds one column per field
 * and sets the item count. The grid then asks for each cell's text through the formatter set in
 * the constructor, which reads the stored dataset and the optional format provider. The optional
 * width provider is used only while columns are built. Two brushes are loaded and frozen once and
 * passed to the cell formatter for every cell.
 */
namespace App.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    internal sealed partial class DatasetGridControl : UserControl
    {
        private Func<string, int> columnWidthProvider;
        private Func<int, int, Morph.FSContracts.ColumnFormat> columnFormatProvider;
        private Morph.FSContracts.IDataset dataset;
        private Brush primaryBrush;
        private Brush secondaryBrush;

        public DatasetGridControl()
        {
            // InitializeComponent must run first so that Grid exists and the resources used by
            // LoadBrushes and the theme can be found.
            this.InitializeComponent();
            this.LoadBrushes();
            ApplySecondaryTheme(this.Grid);
            // From here on, the grid pulls every cell's content from GetCellContent instead of
            // holding values itself.
            this.Grid.SetCellFormatter(new Func<int, int, Tuple<string, TextAlignment, Brush, Brush>>(this.GetCellContent));
        }

        public Func<string, int> GetColumnWidthProvider() => 
            this.columnWidthProvider;

        public void SetColumnWidthProvider(Func<string, int> func)
        {
            this.columnWidthProvider = func;
        }

        public void ClearGrid()
        {
            this.Grid.ResetPanel();
        }

        public void ResetDataset()
        {
            // The dataset is cleared before the view is reset, so any cell request made during the
            // reset gets the empty result from GetCellContent.
            this.SetDataset(null);
            this.Grid.ResetView(true, true);
        }

        /// <summary>
        /// Returns the text, alignment and two brushes for one cell, or an empty result when there
        /// is nothing valid to show.
        /// </summary>
        private Tuple<string, TextAlignment, Brush, Brush> GetCellContent(int columnIndex, int rowIndex)
        {
            // Both index checks are inclusive. For a dataset with Width 3 and Length 10, column 2
            // and row 9 pass, but column 3 gets the empty result below. A null or empty dataset
            // also gets the empty result.
            if ((this.GetDataset() != null) && ((this.GetDataset().Width > 0) && ((this.GetDataset().Length > 0) && (Morph.CSContracts.Util.NumberUtil.IsBetween<int>(columnIndex, 0, this.GetDataset().Width - 1, true, true) && Morph.CSContracts.Util.NumberUtil.IsBetween<int>(rowIndex, 0, this.GetDataset().Length - 1, true, true)))))
            {
                Morph.FSContracts.ColumnFormat columnFormat;
                // A format provider, when one is set, overrides the format stored in the field's
                // metadata, and it can vary by row as well as by column.
                if (this.GetColumnFormatProvider() != null)
                {
                    columnFormat = this.GetColumnFormatProvider()(columnIndex, rowIndex);
                }
                else
                {
                    columnFormat = this.GetDataset().Fields[columnIndex].MetaColumn.Format;
                }
                return Morph.CSContracts.Util.ContractsUtil.GetCellTextAndAlignmentColorWithFormat(this.GetDataset(), columnFormat, columnIndex, rowIndex, this.primaryBrush, this.secondaryBrush);
            }
            // Empty text, left alignment and null brushes are what a cell shows for a missing
            // dataset or an out-of-range index.
            return new Tuple<string, TextAlignment, Brush, Brush>(string.Empty, TextAlignment.Left, null, null);
        }

        public ColumnCollection GetColumns() => 
            this.Grid.GetColumns();

        public string GetFontFamilyName() => 
            this.Grid.GetFontFamilyName();

        public void SetFontFamilyName(string text)
        {
            this.Grid.SetFontFamilyName(text);
        }

        public void SetFocusedIndex(int index)
        {
            this.Grid.SetCursorColumn(index);
        }

        public void EnsureCellVisible(int column, int row)
        {
            this.Grid.EnsureCellVisible(column, row);
        }

        public int GetFirstVisibleRow() => 
            this.Grid.GetFirstVisibleRow();

        public int GetLastVisibleRow() => 
            this.Grid.GetLastVisibleRow();

        public string GetCursorCellText() => 
            this.Grid.GetCursorCellText();

        public SortedSet<int> GetSelectedIndices() => 
            this.Grid.GetSelectedColumns();

        /// <summary>
        /// Returns the names in ascending column index order, because the selection is a SortedSet.
        /// The result is a new empty list when nothing is selected.
        /// </summary>
        public List<string> GetSelectedColumnNames()
        {
            if (!this.Grid.HasColumnSelection())
            {
                return new List<string>();
            }
            List<string> list = new List<string>();
            using (SortedSet<int>.Enumerator enumerator = this.Grid.GetSelectedColumns().GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    int current = enumerator.Current;
                    list.Add(this.Grid.GetColumns()[current].Name);
                }
            }
            return list;
        }

        public void SetCursor(int column, int row)
        {
            this.Grid.SetCursor(column, row);
        }

        public bool IsHeaderVisible
        {
            get => 
                this.Grid.GetShowColumnHeaders();
            set
            {
                this.Grid.SetShowColumnHeaders(value);
            }
        }

        public bool IsSortingEnabled
        {
            get => 
                this.Grid.IsSorted();
            set
            {
                this.Grid.SetSorted(value);
            }
        }

        /// <summary>
        /// Only the left edge is checked, so a thickness set through BorderThickness with a zero
        /// left side reports false.
        /// </summary>
        public bool HasBorder() => 
            (this.GridBorder.BorderThickness.Left > 0.0);

        public void SetBorder(bool visible)
        {
            // Sets all four sides together, to 1 when visible and to 0 otherwise.
            this.GridBorder.BorderThickness = new Thickness(visible ? 1 : 0);
        }

        /// <summary>
        /// Hides UserControl.BorderThickness and sets the inner GridBorder instead of the control's
        /// own border.
        /// </summary>
        public new Thickness BorderThickness
        {
            get => 
                this.GridBorder.BorderThickness;
            set
            {
                this.GridBorder.BorderThickness = value;
            }
        }

        public ContextMenu GetContextMenu() => 
            this.Grid.ContextMenu;

        public ContextMenu GetHeaderContextMenu() => 
            this.Grid.GetHeaderContextMenu();

        public void SetHeaderContextMenu(ContextMenu menu)
        {
            this.Grid.SetHeaderContextMenu(menu);
        }

        public void SetColumnContentType(int columnIndex, ArrowKind type)
        {
            // An index outside the current columns is ignored without error.
            if (Morph.CSContracts.Util.NumberUtil.IsBetween<int>(columnIndex, 0, this.Grid.GetColumns().Count - 1, true, true))
            {
                this.Grid.GetColumns()[columnIndex].AdditionalContentType = type;
            }
        }

        public void SetColumnHighlight(int columnIndex, ColumnHighlightType type, Color? color)
        {
            // An out-of-range index is ignored. A null color is stored as given, next to the
            // highlight type.
            if (Morph.CSContracts.Util.NumberUtil.IsBetween<int>(columnIndex, 0, this.Grid.GetColumns().Count - 1, true, true))
            {
                this.Grid.GetColumns()[columnIndex].AdditionalHighlightType = type;
                this.Grid.GetColumns()[columnIndex].AdditionalHighlightColor = color;
            }
        }

        public Func<int, int, Morph.FSContracts.ColumnFormat> GetColumnFormatProvider() => 
            this.columnFormatProvider;

        public void SetColumnFormatProvider(Func<int, int, Morph.FSContracts.ColumnFormat> func)
        {
            this.columnFormatProvider = func;
        }

        public Action<int, int> GetColumnResizingHandler() => 
            this.Grid.GetOnColumnResizing();

        public void SetColumnResizingHandler(Action<int, int> func)
        {
            this.Grid.SetOnColumnResizing(func);
        }

        public Action GetCellActivatedHandler() => 
            this.Grid.GetOnCellActivated();

        public void SetCellActivatedHandler(Action func)
        {
            this.Grid.SetOnCellActivated(func);
        }

        public Action GetDoubleClickHandler() => 
            this.Grid.GetCellCallback();

        public void SetDoubleClickHandler(Action func)
        {
            this.Grid.SetCellCallback(func);
        }

        public Action<int> GetHeaderDoubleClickHandler() => 
            this.Grid.GetOnHeaderDoubleClicked();

        public void SetHeaderDoubleClickHandler(Action<int> func)
        {
            this.Grid.SetOnHeaderDoubleClicked(func);
        }

        public Action GetActiveCellChangedHandler() => 
            this.Grid.GetOnActiveCellChanged();

        public void SetActiveCellChangedHandler(Action func)
        {
            this.Grid.SetOnActiveCellChanged(func);
        }

        public Action GetDragStartingHandler() => 
            this.Grid.GetOnDragStarting();

        public void SetDragStartingHandler(Action func)
        {
            this.Grid.SetOnDragStarting(func);
        }

        public Morph.FSContracts.IDataset GetDataset() => 
            this.dataset;

        private void SetDataset(Morph.FSContracts.IDataset dataset)
        {
            this.dataset = dataset;
        }

        /// <summary>
        /// Replaces the current dataset. A dataset with 2 fields and 5 rows adds 2 columns and sets
        /// the item count to 5. A null dataset leaves the item count at 0.
        /// </summary>
        public void LoadDataset(Morph.FSContracts.IDataset dataset)
        {
            // Resetting first clears the old dataset and view before the new columns are added.
            this.ResetDataset();
            this.SetDataset(dataset);
            if (this.GetDataset() != null)
            {
                for (int i = 0; i <= (this.GetDataset().Fields.Length - 1); i++)
                {
                    Morph.FSContracts.IField field = this.GetDataset().Fields[i];
                    // The width provider is keyed by field name. When no provider is set, the
                    // width comes from the field's metadata.
                    int width = (this.GetColumnWidthProvider() != null) ? this.GetColumnWidthProvider()(field.Name) : field.MetaColumn.Width;
                    this.Grid.GetColumns().Add(new Morph.Controls.DataGrid.DataGridColumn(field.Name, width));
                }
                this.Grid.SetItemCount(this.GetDataset().Length);
            }
            else
            {
                this.Grid.SetItemCount(0);
            }
        }

        /// <summary>
        /// FindResource throws when a key is missing. Freezing makes each brush read-only, which is
        /// why they can be shared by every cell result.
        /// </summary>
        private void LoadBrushes()
        {
            this.primaryBrush = (Brush) base.FindResource("hd44fe6c58b3ce53aa9cbdc3a702e8bae");
            this.primaryBrush.Freeze();
            this.secondaryBrush = (Brush) base.FindResource("h605de933ec55c9ab0f6c6875bf2120ce");
            this.secondaryBrush.Freeze();
        }

        /// <summary>
        /// Static, so it can theme any DataGridControl. The colors are looked up through that
        /// grid's own resources, and ResetPanel is called after all four are set.
        /// </summary>
        public static void ApplyPrimaryTheme(DataGridControl grid)
        {
            grid.SetBackgroundColor((Color) grid.FindResource("h33c3fd17b8241d3267400c9c955a9c5b"));
            grid.SetRangeSelectionColor((Color) grid.FindResource("h1f71bf0a2c8a049a73102828aca110fa"));
            grid.SetTextColor((Color) grid.FindResource("h965206ca03ad1ff7fcd14b277804aa84"));
            grid.SetRowBackgroundColor((Color) grid.FindResource("h3478b08b6d655ee809b4abb8a8e8b672"));
            grid.ResetPanel();
        }

        /// <summary>
        /// Same steps as ApplyPrimaryTheme with a second set of resource keys. The constructor
        /// applies this one by default.
        /// </summary>
        public static void ApplySecondaryTheme(DataGridControl grid)
        {
            grid.SetBackgroundColor((Color) grid.FindResource("h0e8f27c7fff58b54fdea2451f3762253"));
            grid.SetRangeSelectionColor((Color) grid.FindResource("h1fc2f7a1d29c45dc9cd46e6dad4017a8"));
            grid.SetTextColor((Color) grid.FindResource("h908c53a5f76c3cf79e3114a9a73c8364"));
            grid.SetRowBackgroundColor((Color) grid.FindResource("hfdbc5690a5badc21bc749c6fb7301755"));
            grid.ResetPanel();
        }

        private void OnCopyMenuItemClick(object sender, RoutedEventArgs e)
        {
            // Uses the same clipboard helper as the Ctrl+C path in OnPreviewKeyDown.
            ClipboardHelper.CopyCellText(this.Grid);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Matches only Ctrl with no other modifier, so Ctrl+Shift+C is not taken. It also
            // copies only when the helper reports a valid cell.
            if ((e.Key == Key.C) && ((Keyboard.Modifiers == ModifierKeys.Control) && ClipboardHelper.HasValidCell(this.Grid)))
            {
                ClipboardHelper.CopyCellText(this.Grid);
                // Marking the event handled stops further handling of this key press. The base
                // method is still called afterwards in both cases.
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }
    }
}
