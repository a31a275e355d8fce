/*
 * Shows one column's value profile as a two-column grid of values and counts inside a resizable
 * card. It turns clicks, filter text and header clicks into calls on the ProfileFieldView that
 * holds the values, their selection and their sort. ShowField binds the card to a dataset column
 * and must run before most other members, because several of them read fieldView without a null
 * check. The grid pulls cell text and colours through GetFieldViewItem and DrawItemBackground.
 * After each change to the view the grid panel is reset and UpdateButtons picks which status
 * border shows. ViewState gates filtering, counting, selection and sorting, and callers receive
 * selection, sort, resize, hover and content changes through handler lists they register with the
 * Add and Remove methods.
 */
namespace App.Controls
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading;
  using System.Threading.Tasks;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using Morph.CSContracts;
  using Morph.CSContracts.Util;
  using Morph.CSViewer.Properties;
  using Morph.FSContracts;
  using Morph.FSContracts.Profiling.Views;
  using System.Windows.Media;
  using Morph.FSContracts.Profiling.Domain;
  using System.Globalization;
  using Microsoft.FSharp.Core;
  using SelectionMode = Morph.FSContracts.Profiling.Views.SelectionMode;

  internal sealed partial class ProfileFieldControl : UserControl
  {
    private ProfileFieldView fieldView;
    private bool isInteractive;
    private ProfileDatasetView datasetView;
    private MetaColumn column;
    private SortOrder sortOrder;
    private SortField sortField;
    /// <summary>
    /// Anchor row for shift-click range selection. It starts at 0 and is only moved by plain clicks
    /// in SelectField.
    /// </summary>
    private int lastClickedRowForSelection;
    /// <summary>
    /// Token source for the 50 ms delay started by each filter text change. FilterTimerStop cancels
    /// it, which keeps the error panel from being shown.
    /// </summary>
    private CancellationTokenSource filterTimerTokenSource;
    private ViewState viewState;
    /// <summary>
    /// Pointer position in this control's coordinates while the resize grip holds the mouse
    /// capture, and null otherwise. Each mouse move measures the width change against it.
    /// </summary>
    private Point? mousePositionWhenCaptured;
    private EventHandler contentChanged;
    private EventHandler previewMouseDown;
    private EventHandler mouseHover;
    private EventHandler selectionChanged;
    private EventHandler sortChanged;
    private EventHandler resizeCompleted;
    /// <summary>
    /// These four brushes are returned unchanged by the private brush properties below and used
    /// only in cell formatting and drawing.
    /// </summary>
    private readonly Brush ExclusionBackColor = Brushes.Yellow;
    private readonly Brush NotUsedCountBackColor = Brushes.Gainsboro;
    private readonly Brush SingleValueTextBackColor = Brushes.LightBlue;
    private readonly Brush FieldBarForegroundColor = Brushes.Blue;

    public ProfileFieldControl()
    {
      this.InitializeComponent();
      // The order in which columns are added fixes the indexes: 0 is the value column and 1 is the
      // count column. GetFieldViewItem, SortListBox, UpdateSortIndicators and both column width
      // properties rely on these indexes.
      this.profileGrid.GetColumns().Add(new Morph.Controls.DataGrid.DataGridColumn("Value", 120));
      this.profileGrid.GetColumns().Add(new Morph.Controls.DataGrid.DataGridColumn("Count", 80));
      // The grid does not store cells. It calls back into this control for each cell's text and
      // colours, and for the count bar drawn behind it.
      this.profileGrid.SetCellFormatter(this.GetFieldViewItem);
      this.profileGrid.SetCellRenderer(this.DrawItemBackground);
      this.profileGrid.SetOnHeaderClicked(this.SortListBox);
      this.profileGrid.SetOnCellActivated(this.SelectField);
      this.profileGrid.SetOnColumnResized(this.OnProfileGridColumnResized);
      this.appliedIcon.Source = ImageLoader.Load(@"Bilder\Applied.png");
    }

    public string ColumnName { get; private set; }

    public ProfileFieldView CurrentView
    {
      get
      {
        return this.fieldView;
      }

      private set
      {
        this.fieldView = value;
      }
    }

    protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
    {
      // Outside interactive mode, any press in the card is reported to listeners first. Base
      // handling still runs in both modes, so the press also reaches the child controls.
      if (!IsInteractive)
      {
        this.RaisePreviewMouseDown(EventArgs.Empty);
      }

      base.OnPreviewMouseDown(e);
    }

    public void ShowField(string column, Dataset dataset, ProfileDatasetView datasetView)
    {
      // With no dataset or no column name, only the selection of the current view is cleared. The
      // bound column and view are left as they were.
      if (dataset == null || string.IsNullOrEmpty(column))
      {
        this.ClearSelection();
        return;
      }

      var field = dataset.FindField(column);
      // An unknown column returns before any state changes, so the card keeps showing its previous
      // field.
      if (OptionExt.IsNone(field))
      {
        return;
      }

      // Name, toolbar text and meta column are set before the index lookup. A missing index
      // therefore leaves the new name alongside the old field view.
      this.ColumnName = column;
      this.toolbar.SetContent(column);
      this.column = field.Value.MetaColumn;

      this.datasetView = datasetView;

      var fieldIndex = dataset.FindFieldIndex(column);
      if (OptionExt.IsNone(fieldIndex))
      {
        return;
      }

      // An existing view for this column is reused, so its selection and changes survive
      // re-showing the card. SingleOrDefault throws if the dataset view holds two views with the
      // same column name.
      this.fieldView = this.datasetView.GetProfileFieldViews().SingleOrDefault(o => o.ColumnName == column);
      if (this.fieldView == null)
      {
        this.fieldView = this.datasetView.CreateProfileFieldView(fieldIndex.Value, CancellationToken.None);
      }

      // Sort arrows are cleared here. The new view is not sorted until UpdateSortIndicators runs.
      this.profileGrid.ClearContentTypes();
      this.ApplyFilter();
      this.UpdateButtons();
    }

    private void RevertButtonClick(object sender, RoutedEventArgs e)
    {
      this.RevertChanges();
    }

    private void ApplyButtonClick(object sender, RoutedEventArgs e)
    {
      this.RaiseSelectionChanged(EventArgs.Empty);
    }

    private void FilterTextBoxTextChanged(object sender, TextChangedEventArgs e)
    {
      try
      {
        // The delay is started without being awaited, and ApplyFilter runs synchronously right
        // after it. The finally block then cancels the token and restores the list, so the error
        // panel is only shown if the 50 ms delay completes before that cancel.
        this.filterTimerTokenSource = new CancellationTokenSource();
        this.ApplyFilterAsync(this.filterTimerTokenSource.Token);
        this.ApplyFilter();
      }
      catch (OperationCanceledException)
      {
        // gobble it
      }
      finally
      {
        this.FilterTimerStop();
      }
    }

    private void FilterTextBoxMouseDown(object sender, MouseButtonEventArgs e)
    {
      this.Focus();
    }

    private void TotalCountLabelMouseEnter(object sender, MouseEventArgs e)
    {
      this.RaiseMouseHover(e);
    }

    private void UnselectAllClick(object sender, RoutedEventArgs e)
    {
      this.SetSelectionMode(SelectionMode.UnselectAll);
      this.RaiseSelectionChanged(EventArgs.Empty);
    }

    private void UpdateButtons()
    {
      // Only Ready with a bound view shows a border. The changes and applied borders can both be
      // visible, and the default border appears only when neither applies. Every other case hides
      // all three.
      if (this.ViewState == ViewState.Ready && this.fieldView != null)
      {
        bool hasAppliedSelection = this.fieldView.HasAppliedSelection;
        bool hasChanges = this.fieldView.HasChanges();
        WpfUtil.SetVisibility(hasChanges, new UIElement[] { changesBorder });
        WpfUtil.SetVisibility(hasAppliedSelection, new UIElement[] { appliedBorder });
        WpfUtil.SetVisibility(!hasChanges && !hasAppliedSelection, new UIElement[] { defaultBorder });
      }
      else
      {
        WpfUtil.SetVisibility(false, new UIElement[] { changesBorder, appliedBorder, defaultBorder });
      }
    }

    public bool IsInteractive
    {
      get
      {
        return this.isInteractive;
      }

      set
      {
        // The toolbar's active look follows this flag. OnPreviewMouseDown raises its event only
        // while the flag is false.
        this.isInteractive = value;
        this.toolbar.SetActive(value);
      }
    }

    public void ApplyFilter()
    {
      if (this.ViewState != ViewState.Ready)
      {
        return;
      }

      if (this.fieldView != null)
      {
        // The view is filtered with the current box text, and the grid's row count is set to the
        // filtered length. An empty grid results when no view is bound.
        this.fieldView.Filter(this.filterBox.Text, CancellationToken.None);
        this.profileGrid.SetItemCount(this.fieldView.Length);
        this.profileGrid.ResetPanel();
      }
      else
      {
        this.profileGrid.ResetView(false, true);
      }

      this.DisplayNameCountUnique();
    }

    private void DisplayNameCountUnique()
    {
      if (this.ViewState == ViewState.Ready && this.fieldView != null)
      {
        if (this.fieldView.HasAppliedSelection)
        {
          // Builds the applied count, then Strings.Of, then the view length. For example, 3
          // applied values in a 40-row view give 3, the Of text and 40. The total label and the
          // unique marker are updated only when no selection has been applied.
          var text = this.fieldView.AppliedSelectionCount.ToString(NumberFormatInfo.InvariantInfo) + Strings.Of + this.fieldView.Length.ToString(NumberFormatInfo.InvariantInfo);
          appliedCountLabel.Text = text;
          appliedIcon.ToolTip = Strings.AppliedSelectionTooltipText + text;
        }
        else
        {
          totalCountText.Text = Strings.FieldTotalCount + this.fieldView.Length.ToString(NumberFormatInfo.InvariantInfo);
          WpfUtil.SetVisibility(this.fieldView.IsUnique, new UIElement[] { uniqueText });
        }
      }
    }

    public Filter BuildFilter(bool addValues)
    {
      // The card's width is truncated to int. The column widths come from grid columns 0 and 1.
      var filter = new Filter
      {
        ColumnName = this.ColumnName,
        Width = (int)this.Width,
        ValueColumnWidth = this.ValueColumnWidth,
        CountColumnWidth = this.CountColumnWidth
      };

      // When sortField or sortOrder matches neither case, the filter's sort column and sort order
      // keep the values set by the Filter constructor.
      if (this.sortField == SortField.Value)
      {
        filter.SortColumn = FilterSortColumn.Value;
      }
      else if (this.sortField == SortField.Count)
      {
        filter.SortColumn = FilterSortColumn.Count;
      }

      if (this.sortOrder == SortOrder.Asc)
      {
        filter.SortOrder = SortOrderWithNone.Asc;
      }
      else if (this.sortOrder == SortOrder.Desc)
      {
        filter.SortOrder = SortOrderWithNone.Desc;
      }

      if (addValues && this.ViewState == ViewState.Ready && this.fieldView != null)
      {
        // The applied values are added, those that the card's text filter hides included; nothing
        // is added outside the Normal state or without a field view.
        filter.Values.UnionWith(this.fieldView.GetAppliedSelectedCells());
      }

      return filter;
    }

    public void SelectMatchingRows(CellSet cellSet)
    {
      if (this.ViewState == ViewState.Ready && this.fieldView != null && cellSet != null && cellSet.Count > 0)
      {
        var rowIndices = new List<int>();
        // Walks every row of the current, text-filtered view. For example, rows holding A, B and C
        // with a cell set {C, A} yield the indexes [0, 2].
        for (var rowIndex = 0; rowIndex <= this.fieldView.Length - 1; rowIndex++)
        {
          if (cellSet.Contains(this.fieldView.GetLine(rowIndex).Value))
          {
            rowIndices.Add(rowIndex);
          }
        }

        // NewRows replaces the selection with exactly the matching rows. The grid is not reset
        // here, so callers refresh it through RefreshGrid.
        this.fieldView.Select(SelectionMode.NewRows(rowIndices.ToArray()), CancellationToken.None);
      }
    }

    /// <returns>True if the filter is applied.</returns>
    public bool ApplyChanges()
    {
      // Returns false outside Ready or before a dataset view is bound. Otherwise the result of
      // Apply on the dataset view is returned.
      return (this.ViewState == ViewState.Ready && this.datasetView != null && this.datasetView.Apply(this.fieldView, CancellationToken.None));
    }

    public void RefreshGrid()
    {
      this.profileGrid.ResetPanel();
      this.UpdateButtons();
      this.DisplayNameCountUnique();
    }

    public void RevertChanges()
    {
      // fieldView is used without a null check, so ShowField must have bound a view first.
      this.fieldView.Revert();

      this.profileGrid.ResetPanel();

      this.UpdateButtons();
    }

    public void ClearSelection()
    {
      // Outside Ready neither the view nor the grid is touched.
      if (this.ViewState != ViewState.Ready)
      {
        return;
      }

      if (this.fieldView != null)
      {
        this.fieldView.Select(SelectionMode.UnselectAll, CancellationToken.None);
      }

      this.profileGrid.ResetView(false, true);
    }

    public int ValueColumnWidth
    {
      get
      {
        // Index 0 is the value column added first in the constructor.
        return this.profileGrid.GetColumns()[0].Width;
      }

      set
      {
        this.profileGrid.GetColumns()[0].Width = value;
      }
    }

    public int CountColumnWidth
    {
      get
      {
        // Index 1 is the count column added second in the constructor.
        return this.profileGrid.GetColumns()[1].Width;
      }

      set
      {
        this.profileGrid.GetColumns()[1].Width = value;
      }
    }

    public ContextMenu ToolbarMenu
    {
      get
      {
        return this.toolbar.ContextMenu;
      }

      set
      {
        this.toolbar.ContextMenu = value;
      }
    }

    private Tuple<string, TextAlignment, Brush, Brush> GetFieldViewItem(int columnIndex, int rowIndex)
    {
      // Rows outside 0 to Length-1 fall through to an empty, left-aligned cell, which covers a
      // grid asking for rows beyond a shortened filtered view.
      if (NumberUtil.IsBetween(rowIndex, 0, this.fieldView.Length - 1))
      {
        var line = this.fieldView.GetLine(rowIndex);

        if (columnIndex == 0)
        {
          Brush backColor = null;
          // Value cell colours in priority order: a selected row with count 0 gets light blue; any
          // other selected row gets yellow; an unselected row with count 0 gets gainsboro; all
          // remaining rows get no background.
          var isSelected = this.fieldView.IsSelected(rowIndex);
          var hasNoValue = line.Count == 0;
          var isSelectedWithoutValue = this.fieldView.IsSelected(rowIndex) && hasNoValue;
          // Selected rows without a value are handled first; other selected rows get the
          // exclusion colour.
          if (isSelectedWithoutValue)
          {
            backColor = this.SingleValueBackBrush;
          }
          else if (isSelected)
          {
            backColor = this.ExclusionBackBrush;
          }
          else if (hasNoValue)
          {
            backColor = this.NotUsedBackBrush;
          }

          return new Tuple<string, TextAlignment, Brush, Brush>(ContractsUtil.GetCellText(line.Value, this.column.Format), ContractsUtil.GetCellAlignment(line.Value), backColor, null);
        }
        else
        {
          // The count column is right-aligned and uncoloured. Its bar is painted separately by
          // DrawItemBackground.
          return new Tuple<string, TextAlignment, Brush, Brush>(line.Count.ToString(), TextAlignment.Right, null, null);
        }
      }

      return new Tuple<string, TextAlignment, Brush, Brush>(string.Empty, TextAlignment.Left, null, null);
    }

    private void SelectField()
    {
      // Ignores activations on a cursor row outside the current view's rows.
      if (!NumberUtil.IsBetween(this.profileGrid.GetCursorRow(), 0, this.fieldView.Length - 1))
      {
        return;
      }

      // Shift-click selects the whole range between the anchor row and the clicked row without
      // moving the anchor, so repeated shift-clicks extend from the same start row. An anchor that
      // the card's filter has left beyond the rows shown counts as none.
      if (Keyboard.Modifiers == ModifierKeys.Shift && this.profileGrid.GetCursorRow() != this.lastClickedRowForSelection && this.lastClickedRowForSelection < this.fieldView.Length)
      {
        // lastClicked holds the lower index and first the higher after the swap. With anchor 7 and
        // a click on 3 the pair stays (3, 7); with anchor 2 and a click on 5 it becomes (2, 5).
        // Both are passed with step 1 to IntList.
        var lastClicked = this.profileGrid.GetCursorRow();
        var first = this.lastClickedRowForSelection;

        if (lastClicked > first)
        {
          HelperUtil.Swap(ref lastClicked, ref first);
        }

        var selectionMode = SelectionMode.NewRows(CollectionUtil.IntList(lastClicked, first, 1).ToArray());
        this.fieldView.Select(selectionMode, CancellationToken.None);
      }
      else
      {
        // A plain click toggles the clicked row's selection and makes that row the new anchor.
        var selectionMode = SelectionMode.NewRow(this.profileGrid.GetCursorRow(), !this.fieldView.IsSelected(this.profileGrid.GetCursorRow()));
        this.fieldView.Select(selectionMode, CancellationToken.None);

        this.lastClickedRowForSelection = this.profileGrid.GetCursorRow();
      }

      this.profileGrid.ResetPanel();
      this.UpdateButtons();
    }

    private void DrawItemBackground(DrawingContext drawingContext, int column, int rowIndex, Rect visibleRect)
    {
      if (!NumberUtil.IsBetween(rowIndex, 0, this.fieldView.Length - 1) || this.datasetView == null)
      {
        return;
      }

      var line = this.fieldView.GetLine(rowIndex);

      // Draws a bar in the count column sized by the row's share of the dataset total. A zero
      // total draws nothing, which avoids dividing by zero.
      if (column == 1 && this.datasetView.TotalCount > 0)
      {
        var perc = (double)line.Count / (double)this.datasetView.TotalCount;
        var width = visibleRect.Width * perc;
        NumberUtil.MakeBetween(ref width, 0d, visibleRect.Width);

        // The bar grows leftward from the cell's right edge. For example, a count of 50 out of 200
        // in an 80-wide cell gives a share of 0.25 and a width of 20, so the bar starts 60 from
        // the cell's left.
        drawingContext.DrawRectangle(this.FieldBarBrush, null, new Rect(visibleRect.Left + visibleRect.Width - width, visibleRect.Top, width, visibleRect.Height));
      }
    }

    private void SelectAllClick(object sender, RoutedEventArgs e)
    {
      this.SetSelectionMode(SelectionMode.All);
    }

    private void SelectOnlyTopClick(object sender, RoutedEventArgs e)
    {
      this.SetSelectionMode(SelectionMode.Possible);
    }

    private void SelectBadValueClick(object sender, RoutedEventArgs e)
    {
      this.SetSelectionMode(SelectionMode.UnselectAll);
    }

    private void SelectExcludedClick(object sender, RoutedEventArgs e)
    {
      this.SetSelectionMode(SelectionMode.Excluded);
    }
    
    /// <summary>
    /// Shared by the toolbar selection commands. fieldView must already be bound, since it is used
    /// without a null check.
    /// </summary>
    public void SetSelectionMode(SelectionMode selectionMode)
    {
      this.fieldView.Select(selectionMode, CancellationToken.None);
      this.profileGrid.ResetPanel();

      this.UpdateButtons();
    }

    private void SortListBox(int columnIndex)
    {
      // Header 0 sorts by value and any other header sorts by count.
      var sortField = columnIndex == 0 ? SortField.Value : SortField.Count;

      if (this.sortField != sortField)
      {
        // Switching to a new column always starts descending. Clicking the same column again flips
        // the order, so clicking Count twice gives Desc and then Asc.
        this.sortOrder = SortOrder.Desc;
      }
      else
      {
        this.sortOrder = this.sortOrder == SortOrder.Asc ? SortOrder.Desc : SortOrder.Asc;
      }

      this.sortField = sortField;

      // UpdateSortIndicators both draws the arrow and sorts the view, so it must run before the
      // panel reset redraws the rows.
      this.UpdateSortIndicators();
      this.profileGrid.ResetPanel();

      this.RaiseSortChanged(EventArgs.Empty);
    }
    
    /// <summary>
    /// Set the sort column field.
    /// </summary>
    public void ApplySortFromFilter(FilterSortColumn sortField, SortOrderWithNone sortOrder)
    {
      // A None column or None order leaves the previous sort unchanged. This method does not sort
      // the view, so UpdateSortIndicators is needed afterwards.
      if (sortField != FilterSortColumn.None && sortOrder != SortOrderWithNone.None)
      {
        this.sortField = sortField == FilterSortColumn.Value ? SortField.Value : SortField.Count;
        this.sortOrder = sortOrder == SortOrderWithNone.Asc ? SortOrder.Asc : SortOrder.Desc;
      }
    }

    public void UpdateSortIndicators()
    {
      // Clearing first removes the arrow from the other column. In CalculatedField, or with no
      // view, the arrows stay cleared and no sort is done.
      this.profileGrid.ClearContentTypes();

      if (this.sortField != null && this.sortOrder != null && this.fieldView != null && this.ViewState != ViewState.CalculatedField)
      {
        var columnIndex = this.sortField == SortField.Value ? 0 : 1;
        if (this.sortOrder == SortOrder.Asc)
        {
          this.profileGrid.GetColumns()[columnIndex].AdditionalContentType = ArrowKind.Up;
        }
        else if (this.sortOrder == SortOrder.Desc)
        {
          this.profileGrid.GetColumns()[columnIndex].AdditionalContentType = ArrowKind.Down;
        }

        this.fieldView.Sort(new SortSetting(this.sortField, this.sortOrder), CancellationToken.None);
      }
    }

    private async void ApplyFilterAsync(CancellationToken token)
    {
      try
      {
        // Throws OperationCanceledException when FilterTimerStop cancels the token during the
        // wait. The catch blocks below swallow it along with any other exception.
        await Task.Delay(50, token);

        if (!token.IsCancellationRequested)
        {
          WpfUtil.SetVisibility(true, new UIElement[] { errorPanel });
          WpfUtil.SetVisibility(false, new UIElement[] { listPanel, profileGrid });
        }
      }
      catch (OperationCanceledException)
      {
        // and gobble it
      }
      catch (Exception)
      {
        // and gobble it
      }
    }

    private void FilterTimerStop()
    {
      // Assumes FilterTextBoxTextChanged has already created the token source. The second call
      // restores the list and grid that ApplyFilterAsync may have hidden.
      this.filterTimerTokenSource.Cancel();
      WpfUtil.SetVisibility(false, new UIElement[] { errorPanel });
      WpfUtil.SetVisibility(true, new UIElement[] { listPanel, profileGrid });
    }

    public ViewState ViewState
    {
      get
      {
        return this.viewState;
      }

      set
      {
        this.viewState = value;
        // Values other than the three listed cases change no visibility, but UpdateButtons still
        // runs for them.
        switch (this.viewState)
        {
          case ViewState.Ready:
            WpfUtil.SetVisibility(true, new UIElement[] { filterBox, listPanel, profileGrid });
            WpfUtil.SetVisibility(false, new UIElement[] { emptyPanel, errorPanel });
            break;
          case ViewState.CalculatedField:
            // appliedBorder is not in this list. UpdateButtons hides it right after, because the
            // state is no longer Ready.
            WpfUtil.SetVisibility(false, new UIElement[] { filterBox, listPanel, profileGrid, changesBorder, defaultBorder });
            WpfUtil.SetVisibility(true, new UIElement[] { emptyPanel });
            break;
          case ViewState.ExceptionOnGetFieldValues:
            WpfUtil.SetVisibility(false, new UIElement[] { filterBox, listPanel, profileGrid, emptyPanel, changesBorder, defaultBorder });
            WpfUtil.SetVisibility(true, new UIElement[] { errorPanel });
            break;
        }

        this.UpdateButtons();
      }
    }

    private Brush ExclusionBackBrush
    {
      get
      {
        return this.ExclusionBackColor;
      }
    }

    private Brush NotUsedBackBrush
    {
      get
      {
        return this.NotUsedCountBackColor;
      }
    }

    private Brush SingleValueBackBrush
    {
      get
      {
        return this.SingleValueTextBackColor;
      }
    }

    private Brush FieldBarBrush
    {
      get
      {
        return this.FieldBarForegroundColor;
      }
    }

    private void OnCustomSplitterOnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      this.mousePositionWhenCaptured = e.GetPosition(this);
      // Capturing on the grip keeps move and up events arriving even when the pointer leaves the
      // narrow grip during a drag.
      resizeGrip.CaptureMouse();
    }

    private void OnCustomSplitterOnMouseMove(object sender, MouseEventArgs e)
    {
      if (this.mousePositionWhenCaptured.HasValue)
      {
        var currentPositionWhenCaptured = e.GetPosition(resizeGrip);

        // Outside the grid from both sides
        if (this.Width == this.MinWidth && currentPositionWhenCaptured.X < -10.0)
        {
          return;
        }

        if (this.Width == this.MaxWidth && currentPositionWhenCaptured.X > resizeGrip.Width + 10.0)
        {
          return;
        }

        var currentPosition = e.GetPosition(this);
        // The width changes by the pointer's movement since the last event, then is kept within
        // MinWidth and MaxWidth. For example, a width of 200 with the baseline at x 300 and the
        // pointer at x 315 gives 215.
        var diff = currentPosition.X - this.mousePositionWhenCaptured.Value.X;
        var currentWidth = this.Width + diff;
        NumberUtil.MakeBetween(ref currentWidth, this.MinWidth, this.MaxWidth);
        this.Width = currentWidth;

        // Moving the baseline to the current position makes each move add only its own increment,
        // not the whole distance since the press.
        this.mousePositionWhenCaptured = e.GetPosition(this);
      }
    }

    private void OnCustomSplitterOnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      resizeGrip.ReleaseMouseCapture();
      this.mousePositionWhenCaptured = null;
      // Listeners are told once per drag, on release, not on every move.
      this.RaiseResizeCompleted(EventArgs.Empty);
    }

    private void OnProfileGridColumnResized(int column, int width)
    {
      // A column resize inside the grid is reported like a card resize, so listeners can read
      // ValueColumnWidth and CountColumnWidth.
      this.RaiseResizeCompleted(EventArgs.Empty);
    }

    /// <summary>
    /// Each Add and Remove pair combines a handler into, or removes it from, a private delegate
    /// that the matching Raise method invokes.
    /// </summary>
    public void AddContentChanged(EventHandler handler)
    {
      this.contentChanged += handler;
    }

    public void RemoveContentChanged(EventHandler handler)
    {
      this.contentChanged -= handler;
    }

    public void AddPreviewMouseDown(EventHandler handler)
    {
      this.previewMouseDown += handler;
    }

    public void RemovePreviewMouseDown(EventHandler handler)
    {
      this.previewMouseDown -= handler;
    }

    public void AddMouseHover(EventHandler handler)
    {
      this.mouseHover += handler;
    }

    public void RemoveMouseHover(EventHandler handler)
    {
      this.mouseHover -= handler;
    }

    public void AddSelectionChanged(EventHandler handler)
    {
      this.selectionChanged += handler;
    }

    public void RemoveSelectionChanged(EventHandler handler)
    {
      this.selectionChanged -= handler;
    }

    public void AddSortChanged(EventHandler handler)
    {
      this.sortChanged += handler;
    }

    public void RemoveSortChanged(EventHandler handler)
    {
      this.sortChanged -= handler;
    }

    public void AddResizeCompleted(EventHandler handler)
    {
      this.resizeCompleted += handler;
    }

    public void RemoveResizeCompleted(EventHandler handler)
    {
      this.resizeCompleted -= handler;
    }
    
    protected void RaiseContentChanged(EventArgs e)
    {
      // Raise methods do nothing when no handler is registered and always pass this control as the
      // sender.
      if (this.contentChanged != null)
      {
        this.contentChanged(this, e);
      }
    }

    protected void RaisePreviewMouseDown(EventArgs e)
    {
      if (this.previewMouseDown != null)
      {
        this.previewMouseDown(this, e);
      }
    }

    protected void RaiseMouseHover(EventArgs e)
    {
      if (this.mouseHover != null)
      {
        this.mouseHover(this, e);
      }
    }

    protected void RaiseSelectionChanged(EventArgs e)
    {
      if (this.selectionChanged != null)
      {
        this.selectionChanged(this, e);
      }
    }

    protected void RaiseSortChanged(EventArgs e)
    {
      if (this.sortChanged != null)
      {
        this.sortChanged(this, e);
      }
    }

    protected void RaiseResizeCompleted(EventArgs e)
    {
      if (this.resizeCompleted != null)
      {
        this.resizeCompleted(this, e);
      }
    }

    private void ValuesListBoxContentChanged(object sender, EventArgs e)
    {
      // Content changes from the values list are passed on unchanged to this control's own
      // listeners.
      this.RaiseContentChanged(e);
    }
  }
}
