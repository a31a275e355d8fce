/*
 * Shows a modal dialog that profiles every column of a Dataset and, in selection mode, lets the
 * user pick columns or build a filter for one column. The constructor restores the window layout.
 * The initialization handler then builds the grid columns and one TableMetadataItem per field, and
 * starts a FullTableProfileCalculator with a cancellation token. Each ProfileCalculated event
 * copies the computed counts into the matching items and sends a progress and repaint update to
 * the window's dispatcher. A double-click in selection mode turns the clicked cell into a
 * TableMetadataFilter and closes the dialog, while OK returns only the selected column names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Controls.DataGrid;
using Morph.Filters;
using Morph.FSContracts;
using Morph.FSContracts.Profiling.Domain;
using Morph.FSContracts.Profiling.Views;

namespace App.Controls
{
    internal sealed partial class MetadataSelectionWindow : OwnedDialogWindow
    {
        /// <summary>
        /// Decides whether the dialog offers selection (reset button, options, hint, tree toggle,
        /// double-click) or only shows the profile.
        /// </summary>
        private bool _isShowColumnSelection;
        /// <summary>
        /// Stays null unless a double-click on a mapped column sets it, so closing with OK alone
        /// leaves it null.
        /// </summary>
        private TableMetadataFilter _selectionResult;
        /// <summary>
        /// The same LocationAndSize object the caller passed in. It is synced with the window when
        /// it opens and again when it closes.
        /// </summary>
        private LocationAndSize _windowLocation;
        private Dataset _dataset;
        /// <summary>
        /// One item per dataset field, in field order. The grid displays these same instances, so
        /// updating an item and calling ResetPanel is enough to show new values.
        /// </summary>
        private List<TableMetadataItem> _fieldItems;
        /// <summary>
        /// The same items as _fieldItems, keyed by column name, so a calculation event can find its
        /// item without a scan.
        /// </summary>
        private Dictionary<string, TableMetadataItem> _fieldsDictionary;
        private FullTableProfileCalculator _fullTableProfileCalculator;
        /// <summary>
        /// Created in StartCalculation and cancelled in OnClosing. The null-conditional there
        /// covers a window that closes before any calculation has started.
        /// </summary>
        private CancellationTokenSource _cancelTokenSource;
        /// <summary>
        /// Read by InitializeFields to preselect rows. It is replaced by a new list when the dialog
        /// closes through OK or a double-click.
        /// </summary>
        private List<string> _selectedColumnNames;

        /// <summary>
        /// Returns true if the dialog lets the user select columns.
        /// </summary>
        public bool GetSelectionMode()
        {
            return _isShowColumnSelection;
        }

        /// <summary>
        /// Must be set before the initialization handler runs, because that handler and
        /// InitializeTable read the mode to show controls and wire the double-click callback.
        /// </summary>
        public void SetSelectionMode(bool value)
        {
            _isShowColumnSelection = value;
        }

        /// <summary>
        /// Get or set the column names for the table metadata view control as list.
        /// </summary>
        public List<string> GetSelectedColumnNames()
        {
            return _selectedColumnNames;
        }

        /// <summary>
        /// Holds the caller's list reference on the way in. The dialog never edits that list; on
        /// closing it stores a fresh list from GetPreferredSelection instead.
        /// </summary>
        public void SetSelectedColumnNames(List<string> value)
        {
            _selectedColumnNames = value;
        }

        /// <summary>
        /// Gets the kind of selection showing which fields was selected.
        /// </summary>
        public TableMetadataFilter GetSelectionResult()
        {
            return _selectionResult;
        }

        /// <summary>
        /// Private, so only OnTableViewDoubleClick can give a result to the caller.
        /// </summary>
        private void SetSelectionResult(TableMetadataFilter value)
        {
            _selectionResult = value;
        }

        /// <summary>
        /// Gets the location and size of this window.
        /// </summary>
        public LocationAndSize GetWindowLocation()
        {
            return _windowLocation;
        }

        private void SetWindowLocation(LocationAndSize value)
        {
            _windowLocation = value;
        }

        public MetadataSelectionWindow(Dataset dataset, LocationAndSize location)
        {
            this._dataset = dataset;
            this.SetWindowLocation(location);
            // The brushes are assigned before InitializeComponent, so they exist before the grid
            // can first paint a cell. They are separate grey shades so that neighbouring bar
            // columns can be told apart.
            this.BrushTextPercentage = new SolidColorBrush(Color.FromRgb(0xC8, 0xC8, 0xC8));
            this.BrushNumPercentage = new SolidColorBrush(Color.FromRgb(0xB4, 0xB4, 0xB4));
            this.BrushUniquePercentage = new SolidColorBrush(Color.FromRgb(0xA0, 0xA0, 0xA0));
            this.BrushNullPercentage = new SolidColorBrush(Color.FromRgb(0xDC, 0xDC, 0xDC));
            this.BrushErrorPercentage = new SolidColorBrush(Color.FromRgb(0x90, 0x90, 0x90));
            this.InitializeComponent();
            // Runs last in the constructor, after InitializeComponent has created the window's
            // elements.
            this.RestoreLocationAndSize();
        }

        /// <summary>
        /// Shows the figures worked out so far, and how many of the columns have them.
        /// </summary>
        private void OnProfileCalculatedGuiCallback(ProfileCalculatedEventArgs e)
        {
            // Counts finished items rather than using the event's own field list, so the progress
            // covers every event received so far.
            int calculated = this._fieldItems.Count(item => item.IsCalculated);
            // Math.Max guards against a dataset with no fields: 0 of 0 gives 0 instead of a
            // division by zero. With 3 of 12 columns done, the bar shows 25.
            this.filterHost.Percent = 100d * calculated / Math.Max(1, this._fieldItems.Count);
            this.filterHost.SetLabelText(calculated + " / " + this._fieldItems.Count);
            // Redraws the grid so the values and bars just copied into the items become visible.
            this.metadataGrid.ResetPanel();
        }

        /// <summary>
        /// Called when the dialog is initialized.
        /// </summary>
        private void OnInitialized(object sender, System.EventArgs e)
        {

            // The window is a dialog, so the minimize and maximize buttons are removed.
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);

            WpfUtil.SetVisibility(this.GetSelectionMode(), this.resetButton, this.optionsPanel, this.hintText);
            // In profile-only mode there is nothing to confirm. The single button becomes a cancel
            // button, so Escape also closes the window.
            if (this.GetSelectionMode() == false)
            {
                this.closeButton.Content = "Close";
                this.closeButton.IsCancel = true;
            }
            // Order matters: the grid needs its item type and columns before InitializeFields
            // hands it items. The fields and dictionary must exist before StartCalculation,
            // because the calculation events look items up in them.
            InitializeTable();
            InitializeDataset();
            InitializeFields();
            StartCalculation();
        }
         protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);
            // Runs after the base call, switching the window to manual sizing with a resize grip.
            this.SizeToContent = SizeToContent.Manual;
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
         }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Stops the background profiling so it does not keep working or sending GUI updates to
            // a window that is closing.
            _cancelTokenSource?.Cancel();
            SaveLocationAndSize();
            base.OnClosing(e);
        }

        /// <summary>
        /// Called when OK button is clicked.
        /// </summary>
        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            // OK keeps only the selected column names. The selection result stays as it was, which
            // is null unless a double-click already set it.
            SetSelectedColumnNames(GetPreferredSelection());
            // Setting DialogResult closes the modal window and makes ShowDialog return true.
            DialogResult = true;
        }

        /// <summary>
        /// Starts the background calculation of the column profiles.
        /// </summary>
        private void StartCalculation()
        {
            _cancelTokenSource = new System.Threading.CancellationTokenSource();
            try
            {            
                // The handler is attached before Start is called, so no ProfileCalculated event
                // raised during or after the start can be missed.
                this._fullTableProfileCalculator = new FullTableProfileCalculator(this._dataset, System.TimeSpan.FromMilliseconds(10d));
                this._fullTableProfileCalculator.ProfileCalculated += new ProfileCalculatedEventHandler(this.OnProfileCalculated);
                this._fullTableProfileCalculator.Start(_cancelTokenSource.Token);
            }
            catch (System.OperationCanceledException)
            {
                // Silently dismiss, call is aborted
            }
        }

        /// <summary>
        /// Updates the displayed items from the calculated column profiles.
        /// </summary>
        private void OnProfileCalculated(object sender, ProfileCalculatedEventArgs e)
        {
            // Fields whose name has no matching item are skipped, as are fields whose profile is
            // still None. Skipped items keep IsCalculated false and are not counted as done.
            foreach (var field in e.CalculatedFields)
            {
                if (_fieldsDictionary.ContainsKey(field.Name))
                {
                    var item = _fieldsDictionary[field.Name];
                    if (item != null)
                    {
                        var profile = field.Column.Profile;
                        if (OptionExt.IsSome<Morph.FSContracts.ColumnProfile>(profile) == true)
                        {
                            var profileCount = profile.Value;
                            item.IsCalculated = true;
                            // The column length is used as the item's total count.
                            item.Count = field.Column.Length;
            
                            item.UniqueCount = profileCount.UniqueCount;
                            item.MaxCount = profileCount.MaxCount;
            
                            item.TextCount = profileCount.TextCount;
                            item.NumCount = profileCount.NumCount;
                            item.IntegerCount = profileCount.IntegerCount;
                            item.NonIntegerCount = profileCount.NonIntegerCount;
                            item.DateCount = profileCount.DateCount;
                            item.DateTimeCount = profileCount.DateTimeCount;
                            item.NullCount = profileCount.NullCount;
                            item.ErrorCount = profileCount.ErrorCount;
            
                            // Number bounds are cleared to null when the column has no numbers, so
                            // the grid shows empty cells instead of meaningless bounds. The
                            // text-length bounds below follow the same rule with TextCount.
                            if (item.NumCount > 0)
                            {
                                item.MinNumber = profileCount.MinNumber;
                                item.MaxNumber = profileCount.MaxNumber;
                            }
                            else
                            {
                                item.MinNumber = null;
                                item.MaxNumber = null;
                            }
                            if (item.TextCount > 0)
                            {
                                item.MinTextLength = profileCount.MinTextLength;
                                item.MaxTextLength = profileCount.MaxTextLength;
                            }
                            else
                            {
                                item.MinTextLength = null;
                                item.MaxTextLength = null;
                            }
                            
                            item.NumSum = profileCount.NumSum;
                            item.NumAvg = profileCount.NumAvg;
                            
                            // Called only after every count and bound has been assigned, so
                            // whatever it derives from them sees a complete set.
                            item.Calculate();
                        }
                    }
                }
            }
            // The item updates above run on the calling thread. Only the progress label and
            // repaint go through Dispatcher.Invoke, which waits until the GUI callback has
            // finished.
            this.Dispatcher.Invoke(() => OnProfileCalculatedGuiCallback(e));
        }

        /// <summary>
        /// Initializes the element showing the dataset data.
        /// </summary>
        private void InitializeDataset()
        {

            // Shows the dataset's row count and field count as plain numbers.
            this.rowCountText.Text = this._dataset.Length.ToString();
            this.columnCountText.Text = this._dataset.Fields.Length.ToString();
        }

        /// <summary>
        /// Initialize the large grid.
        /// </summary>
        private void InitializeTable()
        {
            this.metadataGrid.ShowTreeToggle = this.GetSelectionMode();
            // Selection mode uses slightly taller rows (21 instead of 19), together with the tree
            // toggle.
            this.metadataGrid.RowHeight = this.GetSelectionMode() ? 21 : 19;
            this.metadataGrid.SetItemType(typeof(TableMetadataItem));
            this.metadataGrid.SetTypeAheadProperty(nameof(TableMetadataItem.ColumnName));

            // Each column binds to an item property through nameof. OnTablePaint and
            // OnTableViewDoubleClick switch on the same PropertyName, so renaming a property keeps
            // all three in step.
            this.metadataGrid.AddColumn("Column", nameof(TableMetadataItem.ColumnName), 200, TextAlignment.Left, string.Empty);
            this.metadataGrid.AddColumn("Unique %", nameof(TableMetadataItem.UniquesPercentage), 80, TextAlignment.Right, string.Empty);
            this.metadataGrid.AddColumn("Max count", nameof(TableMetadataItem.MaxCount), 80, TextAlignment.Left, string.Empty);
            this.metadataGrid.AddColumn("Empty %", nameof(TableMetadataItem.NullPercentage), 80, TextAlignment.Right, string.Empty);
            this.metadataGrid.AddColumn("Errors %", nameof(TableMetadataItem.ErrorPercentage), 80, TextAlignment.Right, string.Empty);
            this.metadataGrid.AddColumn("Text %", nameof(TableMetadataItem.TextPercentage), 80, TextAlignment.Right, string.Empty);
            this.metadataGrid.AddColumn("Numbers %", nameof(TableMetadataItem.NumPercentage), 80, TextAlignment.Right, string.Empty);
            this.metadataGrid.AddColumn("Integers %", nameof(TableMetadataItem.IntegerPercentage), 80, TextAlignment.Right, string.Empty);
            this.metadataGrid.AddColumn("Non-integers %", nameof(TableMetadataItem.NonIntegerPercentage), 80, TextAlignment.Right, string.Empty);
            this.metadataGrid.AddColumn("Max number", nameof(TableMetadataItem.MaxNumber), 80, TextAlignment.Right, string.Empty);
            this.metadataGrid.AddColumn("Min number", nameof(TableMetadataItem.MinNumber), 80, TextAlignment.Right, string.Empty);
            this.metadataGrid.AddColumn("Max text length", nameof(TableMetadataItem.MaxTextLength), 80, TextAlignment.Right, string.Empty);
            this.metadataGrid.AddColumn("Min text length", nameof(TableMetadataItem.MinTextLength), 80, TextAlignment.Right, string.Empty);

            // Sorting is turned off, so grid rows stay in dataset field order, which matches
            // _fieldItems.
            this.metadataGrid.SetSortingEnabled(false);
            this.metadataGrid.SetSelectionCallback(new System.Action<object>(this.OnGridSelectionChanged));
            this.metadataGrid.SetCellRenderer(new System.Action<DrawingContext, int, int, System.Windows.Rect>(this.OnTablePaint));
            // Double-click is wired only in selection mode, so a profile-only dialog can never
            // produce a filter.
            if (GetSelectionMode()) { this.metadataGrid.SetCellCallback(new System.Action(OnTableViewDoubleClick)); }
            
        }

        /// <summary>
        /// Paints the percentage bars into the data table cells.
        /// </summary>
        private void OnTablePaint(DrawingContext drawingContext, int columnIndex, int rowIndex, System.Windows.Rect cellRect)
        {
            // The column and row indexes passed in are looked up in the grid's current columns and
            // items, then cast to the known column and item types.
            ObjectGridColumn column = (ObjectGridColumn)this.metadataGrid.GetColumns()[columnIndex];
            TableMetadataItem item = (TableMetadataItem)this.metadataGrid.GetItems()[rowIndex];
            double? barLength = null;
            Brush dataBrush = null;
            switch (column.PropertyName)
            {
                // Only the seven percentage columns get a bar. Integer and non-integer share the
                // numbers brush, and every other column falls through with no bar.
                case nameof(TableMetadataItem.UniquesPercentage): 
                    barLength = item.UniquesPercentage;
                    dataBrush = BrushUniquePercentage;
                    break;
                case nameof(TableMetadataItem.NullPercentage):      
                    barLength = item.NullPercentage;
                    dataBrush = BrushNullPercentage;
                    break;
                case nameof(TableMetadataItem.ErrorPercentage):     
                    barLength = item.ErrorPercentage;   
                    dataBrush = BrushErrorPercentage;
                    break;
                case nameof(TableMetadataItem.TextPercentage):      
                    barLength = item.TextPercentage;    
                    dataBrush = BrushTextPercentage;
                    break;
                case nameof(TableMetadataItem.NumPercentage):
                    barLength = item.NumPercentage;
                    dataBrush = BrushNumPercentage;
                    break;
                case nameof(TableMetadataItem.IntegerPercentage):
                    barLength = item.IntegerPercentage; 
                    dataBrush = BrushNumPercentage;
                    break;
                case nameof(TableMetadataItem.NonIntegerPercentage):
                    barLength = item.NonIntegerPercentage; 
                    dataBrush = BrushNumPercentage;
                    break;
            }
            // A null value (not yet calculated) or zero draws nothing.
            if (barLength != null && barLength > 0)
            {
                // Shrinks the bar by 2 pixels at the top and at the bottom, so it does not touch
                // the row borders.
                cellRect.Inflate(0, -2);
                // The value is taken as a fraction of the cell width and clamped to the cell. For
                // example, a cell 80 wide with 0.25 gives a 20-pixel bar.
                double barSize = cellRect.Width * barLength.Value;
                NumberUtil.MakeBetween(ref barSize, 0d, cellRect.Width);
                // The bar is aligned to the right edge: with the 80-wide cell, a 20-pixel bar
                // starts at Left + 60, under the right-aligned number.
                drawingContext.DrawRectangle(dataBrush, null, new System.Windows.Rect(
                    cellRect.Left + cellRect.Width - barSize, 
                    cellRect.Top, barSize, cellRect.Height));
            }
        }

        /// <summary>
        /// Called when mouse was double clicked on the table -> we answer by returning a new selection.
        /// Only available when the dialog lets the user select columns.
        /// It allows a user to select an operation for a column like "select empty values".
        /// </summary>
        private void OnTableViewDoubleClick()
        {
            // The cursor may sit outside the grid's columns or rows, for example when nothing is
            // under it. In that case the double-click is ignored.
            if (NumberUtil.IsBetween(this.metadataGrid.GetCursorColumn(), 0, this.metadataGrid.GetColumns().Count - 1, true, true) == false ||
                NumberUtil.IsBetween(this.metadataGrid.GetCursorRow(), 0, this.metadataGrid.GetItemCount() - 1, true, true) == false)
            {
                return; 
            }
            ObjectGridColumn column = (ObjectGridColumn)this.metadataGrid.GetColumns()[this.metadataGrid.GetCursorColumn()];
            TableMetadataItem item = (TableMetadataItem)this.metadataGrid.GetItems()[this.metadataGrid.GetCursorRow()];
            // Exact equality, so only Ctrl alone inverts the selection; Ctrl+Shift does not.
            bool inverted = Keyboard.Modifiers == ModifierKeys.Control;
            TableMetadataSelection selection = null;
            // Maps the clicked column to a selection kind. The "Column" name column maps to
            // nothing, so double-clicking a name leaves the dialog open.
            switch (column.PropertyName)
            {
                case nameof(TableMetadataItem.UniquesPercentage):
                    selection = Morph.FSContracts.Profiling.Views.TableMetadataSelection.Distinct;
                    break;
                case nameof(TableMetadataItem.MaxCount):
                    selection = Morph.FSContracts.Profiling.Views.TableMetadataSelection.AllUnique;
                    break;
                case nameof(TableMetadataItem.NullPercentage):
                    selection = Morph.FSContracts.Profiling.Views.TableMetadataSelection.Empty;
                    break;
                case nameof(TableMetadataItem.ErrorPercentage):
                    selection = Morph.FSContracts.Profiling.Views.TableMetadataSelection.Error;
                    break;
                case nameof(TableMetadataItem.TextPercentage):
                    selection = Morph.FSContracts.Profiling.Views.TableMetadataSelection.Text;
                    break;
                case nameof(TableMetadataItem.NumPercentage):
                    selection = Morph.FSContracts.Profiling.Views.TableMetadataSelection.Number;
                    break;
                case nameof(TableMetadataItem.IntegerPercentage):
                    selection = Morph.FSContracts.Profiling.Views.TableMetadataSelection.Integer;
                    break;
                case nameof(TableMetadataItem.NonIntegerPercentage):
                    selection = Morph.FSContracts.Profiling.Views.TableMetadataSelection.NonInteger;
                    break;
                case nameof(TableMetadataItem.MaxNumber):
                    selection = Morph.FSContracts.Profiling.Views.TableMetadataSelection.MaxNumber;
                    break;
                case nameof(TableMetadataItem.MinNumber):
                    selection = Morph.FSContracts.Profiling.Views.TableMetadataSelection.MinNumber;
                    break;
                case nameof(TableMetadataItem.MaxTextLength):
                    selection = Morph.FSContracts.Profiling.Views.TableMetadataSelection.MaxTxtLength;
                    break;
                case nameof(TableMetadataItem.MinTextLength):
                    selection = Morph.FSContracts.Profiling.Views.TableMetadataSelection.MinTxtLength;
                    break;
            }
            if (selection != null)
            {
                // The filter targets the column of the clicked row, even if other rows are
                // selected. The selected names are stored as well, before the dialog closes with
                // true.
                this.SetSelectionResult(new TableMetadataFilter(item.ColumnName, selection, 
                    inverted ? TableMetadataSelectionMode.Inverted : TableMetadataSelectionMode.Direct));
                this.SetSelectedColumnNames(GetPreferredSelection());
                DialogResult = true;
            }
        }

        /// <summary>
        /// Initializes the grid items for the file fields.
        /// </summary>
        private void InitializeFields()
        {

            this._fieldItems = new List<TableMetadataItem>();
            // Creates one item per dataset field, in field order, each starting uncalculated.
            for (int i = 0; i <= this._dataset.Fields.Length - 1; i++)
            {
                this._fieldItems.Add(new TableMetadataItem(this._dataset.Fields[i].Name));
            }
            this.metadataGrid.SetItems(this._fieldItems);
            // ToDictionary throws if two fields share a name, which would stop the dialog from
            // initializing.
            this._fieldsDictionary = this._fieldItems.ToDictionary(i => i.ColumnName);

            // Select items from the list of those already selected by this instance
            if (CollectionUtil.IsListNullOrEmpty(this.GetSelectedColumnNames()) == false)
            {
                for (int i = 0; i <= this._fieldItems.Count - 1; i++)
                {
                    if (this.GetSelectedColumnNames().Contains(this._fieldItems[i].ColumnName))
                    {
                        this.metadataGrid.GetSelectedItems().Add(this._fieldItems[i]);
                    }
                }
                // The selection is added directly to the grid's selected items, so the panel is
                // reset here to redraw it.
                this.metadataGrid.ResetPanel();
            }
            UpdateFilterPanel();
        }

        /// <summary>
        /// Returns a list of field names which are selected in the grid.
        /// </summary>
        private List<string> GetPreferredSelection()
        {
            // Returns a new list in the grid's selection order, so the caller's original list is
            // never modified.
            return this.metadataGrid.GetSelectedItems().Cast<TableMetadataItem>().
                Select(i => i.ColumnName).
                ToList<string>();
        }

        /// <summary>
        /// Called when you click the button that clears the selected fields.
        /// </summary>
        private void OnButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Clearing the selection also hides the filter panel through UpdateFilterPanel.
            this.metadataGrid.ClearSelection();
            UpdateFilterPanel();
        }

        /// <summary>
        /// Updates the panel to clear the fields selection. Only visible when fields are selected.
        /// </summary>
        private void UpdateFilterPanel()
        {
            // Called after the grid selection changes (from the grid callback, the clear button
            // and InitializeFields), so the panel follows whether anything is selected.
            WpfUtil.SetVisibility(this.metadataGrid.HasSelection(), this.filterPanel);
        }

        private void RestoreLocationAndSize()
        {
            // Passes false as the third argument to Sync. SaveLocationAndSize makes the same call
            // without it, and that flag is the only difference between restoring and saving.
            WindowLayout.Sync(this, GetWindowLocation(), false);
        }

        private void SaveLocationAndSize()
        {
            // Called from OnClosing, so the layout is synced however the dialog closes.
            WindowLayout.Sync(this, GetWindowLocation());
        }

        /// <summary>
        /// The five brushes are assigned once in the constructor and read only by OnTablePaint.
        /// </summary>
        private Brush BrushTextPercentage { get; }

        private Brush BrushNumPercentage { get; }

        private Brush BrushUniquePercentage { get; }

        private Brush BrushNullPercentage { get; }

        private Brush BrushErrorPercentage { get; }

        /// <summary>
        /// Shows dialog rendering metadata of the CSV file columns. Returns true if user
        /// clicked OK. It updates specified list of column names and shows column metadata items
        /// referenced by names inside the list. Window location and size are specified in
        /// location parameter.
        /// </summary>
        public static bool ShowSelectionDialog(Dataset dataset, ref List<string> selectedColumnNames, out
            TableMetadataFilter selection, LocationAndSize location, Window owner)
        {
            MetadataSelectionWindow view = new MetadataSelectionWindow(dataset, location);
            view.SetSelectionMode(true);
            // Selection mode and the preselected names are set after construction but before
            // ShowDialog, which is when the initialization handler reads them.
            view.SetSelectedColumnNames(selectedColumnNames);
            view.Owner = owner;
            selection = null;
            // Blocks until the dialog closes. The result is true only after OK or a successful
            // double-click.
            bool ok = view.ShowDialog().Value;
            // When the dialog is cancelled, selection stays null and the caller's list reference
            // is left unchanged.
            if (ok)
            {
                // Null when the user closed with OK instead of double-clicking a cell.
                selection = view.GetSelectionResult();
                selectedColumnNames = view.GetSelectedColumnNames();
            }
            return ok;
        }

        /// <summary>
        /// Shows a dialog with the table metadata only, without column selection.
        /// </summary>
        public static void ShowProfileDialog(Dataset dataset, LocationAndSize location, Window owner)
        {
            MetadataSelectionWindow view = new MetadataSelectionWindow(dataset, location);
            view.SetSelectionMode(false);
            view.Owner = owner;
            // The dialog result is ignored, because this mode returns nothing to the caller.
            view.ShowDialog();
        }

        /// <summary>
        /// Called when the selection in the grid changes.
        /// </summary>
        private void OnGridSelectionChanged(object item)
        {
            // The grid passes the changed item, but only the panel visibility depends on it.
            UpdateFilterPanel();
        }
    }
}
