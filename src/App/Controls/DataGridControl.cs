using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;
namespace App.Controls
{
   /// <summary>
   /// Hosts a GridPanel inside a DragScrollViewer and exposes the panel's settings as paired
   /// Get/Set methods or properties. It re-raises the viewer's drag and scroll events, and the
   /// grid's preview mouse down, through four handler lists that hosts join with the Add/Remove
   /// methods below.
   /// </summary>
   internal class DataGridControl : UserControl
   {
      private GridCanvas grid;
      private DragScrollViewer scrollViewer;
      private MouseButtonEventHandler mouseDown;
      private MouseButtonEventHandler mouseUp;
      private ScrollChangedEventHandler scrollChanged;
      private MouseButtonEventHandler mouseDoubleClick;

      public DataGridControl()
      {
         IsTabStop = false;
         // The grid is created before the viewer because the viewer's factory takes the grid as
         // its content.
         grid = new GridCanvas(this);
         scrollViewer = ControlFactory.CreateScrollViewer(grid, true, null, ScrollBarVisibility.Auto, ScrollBarVisibility.Auto);
         scrollViewer.AddDragStartedHandler(HandleDragStarted);
         scrollViewer.AddDragCompletedHandler(HandleDragCompleted);
         // Subscribed before ScrollOwner is assigned, so no scroll change raised by the viewer
         // after this point is missed by OnScrollChanged.
         scrollViewer.ScrollChanged += HandleScrollChanged;
         // The panel scrolls itself through ScrollOwner, so this must point at the viewer that
         // hosts it, or the scroll bars will not follow the panel's offsets.
         grid.ScrollOwner = scrollViewer;
         grid.PreviewMouseDown += HandleGridPreviewMouseDown;
         // The viewer, not the grid, is the direct content. Layout and hit testing reach the grid
         // only through it.
         Content = scrollViewer;
         // FindResource throws if the key cannot be resolved from this element, the application or
         // the theme resources, so construction fails rather than leaving the background unset.
         object v = FindResource(ResourceStrings.GetString(1641164403));
         this.Background = (Brush)v;
      }

      public void ResetPanel()
      {
         grid.RefreshView();
      }

      public void ResetView(bool first, bool second)
      {
         grid.ResetView(first, second);
      }

      public bool EnsureCellVisible(int column, int row)
      {
         return grid.EnsureCellVisible(column, row);
      }

      public void SetScrollOffset(Point offset)
      {
         grid.SetScrollOffset(offset.X, offset.Y);
      }

      public void ScrollToColumn(int column)
      {
         grid.ScrollToColumn(column);
      }

      public void ScrollToRow(int row)
      {
         grid.ScrollToRow(row);
      }

      public ColumnCollection GetSelection()
      {
         return grid.GetColumns();
      }

      /// <summary>
      /// The columns are handed to this control before they are handed to the grid.
      /// </summary>
      public void SetSelection(ColumnCollection value)
      {
         value.SetDataGrid(this);
         grid.SetColumns(value);
      }

      public string GetSelectedText()
      {
         return grid.GetFontFamilyName();
      }

      public void SetSelectedText(string value)
      {
         grid.SetFontFamilyName(value);
      }

      public int GetRowCount()
      {
         return grid.GetFontSize();
      }

      public void SetRowCount(int value)
      {
         grid.SetFontSize(value);
      }

      public int GetItemCount()
      {
         return grid.GetRowCount();
      }

      public void SetItemCount(int value)
      {
         grid.SetRowCount(value);
      }

      public int GetCursorRow()
      {
         return grid.GetCursorRow();
      }

      public void SetCursorRow(int value)
      {
         grid.SetCursorRow(value);
      }

      public int GetCursorColumn()
      {
         return grid.GetCursorColumn();
      }

      public void SetCursorColumn(int value)
      {
         grid.SetCursorColumn(value);
      }

      public SortedSet<int> GetSelectedColumns()
      {
         return grid.GetSelectedColumns();
      }

      public void SetSelectedColumns(SortedSet<int> value)
      {
         grid.SetSelectedColumns(value);
      }

      /// <summary>
      /// Forwards the grid's HasSelection result unchanged.
      /// </summary>
      public bool IsReadOnly()
      {
         return grid.HasSelection();
      }

      /// <summary>
      /// Forwards the grid's HasMultipleSelection result unchanged.
      /// </summary>
      public bool IsEditing()
      {
         return grid.HasMultipleSelection();
      }

      public void SetCursor(int column, int row)
      {
         grid.SetCursor(column, row);
      }

      public void ClearSelection()
      {
         grid.ClearSelection();
      }

      public Func<int, int, Tuple<string, System.Windows.TextAlignment, System.Windows.Media.Brush, System.Windows.Media.Brush>> GetCellFormatter()
      {
         return grid.GetCellTextProvider();
      }

      public void SetCellFormatter(Func<int, int, Tuple<string, System.Windows.TextAlignment, System.Windows.Media.Brush, System.Windows.Media.Brush>> value)
      {
         grid.SetCellTextProvider(value);
      }

      public Func<int, int, bool> GetCellValidator()
      {
         return grid.GetCellHighlightProvider();
      }

      public void SetCellValidator(Func<int, int, bool> value)
      {
         grid.SetCellHighlightProvider(value);
      }

      public Func<int, System.Windows.Media.Brush> GetRowBrushProvider()
      {
         return grid.GetHeaderBrushProvider();
      }

      public void SetRowBrushProvider(Func<int, System.Windows.Media.Brush> value)
      {
         grid.SetHeaderBrushProvider(value);
      }

      public Action<int, int> GetRowAction()
      {
         return grid.GetOnColumnResizing();
      }

      public void SetRowAction(Action<int, int> value)
      {
         grid.SetOnColumnResizing(value);
      }

      public Action<int, int> GetRowUpdateAction()
      {
         return grid.GetOnColumnResized();
      }

      public void SetRowUpdateAction(Action<int, int> value)
      {
         grid.SetOnColumnResized(value);
      }

      public Func<int, int, bool> GetRowSorter()
      {
         return grid.GetCanChangeSelection();
      }

      public void SetRowSorter(Func<int, int, bool> value)
      {
         grid.SetCanChangeSelection(value);
      }

      public Action GetSortAction()
      {
         return grid.GetOnActiveCellChanged();
      }

      public void SetSortAction(Action value)
      {
         grid.SetOnActiveCellChanged(value);
      }

      public Action GetSortReset()
      {
         return grid.GetOnSelectionSetChanged();
      }

      public void SetSortReset(Action value)
      {
         grid.SetOnSelectionSetChanged(value);
      }

      public Action<int> GetRefreshAction()
      {
         return grid.GetOnHeaderClicked();
      }

      public void SetRefreshAction(Action<int> value)
      {
         grid.SetOnHeaderClicked(value);
      }

      public Action<int> GetRefreshHandler()
      {
         return grid.GetOnHeaderDoubleClicked();
      }

      public void SetRefreshHandler(Action<int> value)
      {
         grid.SetOnHeaderDoubleClicked(value);
      }

      public Action GetRowCallback()
      {
         return grid.GetOnCellActivated();
      }

      public void SetRowCallback(Action value)
      {
         grid.SetOnCellActivated(value);
      }

      public Action GetCellCallback()
      {
         return grid.GetOnBackgroundDoubleClicked();
      }

      public void SetCellCallback(Action value)
      {
         grid.SetOnBackgroundDoubleClicked(value);
      }

      public Func<List<int>, System.Collections.IEnumerable> GetRowSource()
      {
         return grid.GetDragDataProvider();
      }

      public void SetRowSource(Func<List<int>, System.Collections.IEnumerable> value)
      {
         grid.SetDragDataProvider(value);
      }

      public Action<List<DataGridColumn>, int> GetColumnAction()
      {
         return grid.GetColumnDropHandler();
      }

      public void SetColumnAction(Action<List<DataGridColumn>, int> value)
      {
         grid.SetColumnDropHandler(value);
      }

      public Action GetRowChangedAction()
      {
         return grid.GetOnDragStarting();
      }

      public void SetRowChangedAction(Action value)
      {
         grid.SetOnDragStarting(value);
      }

      public Action GetRowRemovedAction()
      {
         return grid.GetOnDragCompleted();
      }

      public void SetRowRemovedAction(Action value)
      {
         grid.SetOnDragCompleted(value);
      }

      public Func<int, bool> GetRowFilter()
      {
         return grid.GetChildIndicatorProvider();
      }

      public void SetRowFilter(Func<int, bool> value)
      {
         grid.SetChildIndicatorProvider(value);
      }

      public Action<int> GetPageSize()
      {
         return grid.GetOnTreeToggleClicked();
      }

      public void SetPageSize(Action<int> value)
      {
         grid.SetOnTreeToggleClicked(value);
      }

      public Action<DrawingContext, int, int, Rect> GetCellRenderer()
      {
         return grid.GetCellRenderer();
      }

      public void SetCellRenderer(Action<DrawingContext, int, int, Rect> value)
      {
         grid.SetCellRenderer(value);
      }

      public Color GetSelectionColor()
      {
         return grid.GetBackgroundColor();
      }

      public void SetSelectionColor(Color value)
      {
         grid.SetBackgroundColor(value);
      }

      public Color GetHoverColor()
      {
         return grid.GetRangeSelectionColor();
      }

      public void SetHoverColor(Color value)
      {
         grid.SetRangeSelectionColor(value);
      }

      public Color GetFocusColor()
      {
         return grid.GetTextColor();
      }

      public void SetFocusColor(Color value)
      {
         grid.SetTextColor(value);
      }

      public Color GetLineColor()
      {
         return grid.GetRowBackgroundColor();
      }

      public void SetLineColor(Color value)
      {
         grid.SetRowBackgroundColor(value);
      }

      public Color GetHeaderColor()
      {
         return grid.GetHeaderTextColor();
      }

      public void SetHeaderColor(Color value)
      {
         grid.SetHeaderTextColor(value);
      }

      public Color GetGridColor()
      {
         return grid.GetGridLineColor();
      }

      public void SetGridColor(Color value)
      {
         grid.SetGridLineColor(value);
      }

      public Color GetBackgroundColor()
      {
         return grid.GetIconColor();
      }

      public void SetBackgroundColor(Color value)
      {
         grid.SetIconColor(value);
      }

      public Color GetActiveHeaderColor()
      {
         return grid.GetActiveHeaderColor();
      }

      public void SetActiveHeaderColor(Color value)
      {
         grid.SetActiveHeaderColor(value);
      }

      public Color GetForegroundColor()
      {
         return grid.GetSelectedHeaderColor();
      }

      public void SetForegroundColor(Color value)
      {
         grid.SetSelectedHeaderColor(value);
      }

      public Color GetAlternateColor()
      {
         return grid.GetCursorCellColor();
      }

      public void SetAlternateColor(Color value)
      {
         grid.SetCursorCellColor(value);
      }

      public Color GetDisabledColor()
      {
         return grid.GetSelectedCellColor();
      }

      public void SetDisabledColor(Color value)
      {
         grid.SetSelectedCellColor(value);
      }

      public Color GetBorderColor()
      {
         return grid.GetActiveHeaderTextColor();
      }

      public void SetBorderColor(Color value)
      {
         grid.SetActiveHeaderTextColor(value);
      }

      public Color GetShadowColor()
      {
         return grid.GetCursorCellTextColor();
      }

      public void SetShadowColor(Color value)
      {
         grid.SetCursorCellTextColor(value);
      }

      public bool IsSorted()
      {
         return grid.GetAllowDeselect();
      }

      public void SetSorted(bool value)
      {
         grid.SetAllowDeselect(value);
      }

      public bool GetAllowDrag()
      {
         return grid.GetAllowDrag();
      }

      public void SetAllowDrag(bool value)
      {
         grid.SetAllowDrag(value);
      }

      public bool GetShowColumnHeaders()
      {
         return grid.GetShowColumnHeaders();
      }

      public void SetShowColumnHeaders(bool value)
      {
         grid.SetShowColumnHeaders(value);
      }

      public int GetDragThreshold()
      {
         return grid.GetDragThreshold();
      }

      public void SetDragThreshold(int value)
      {
         grid.SetDragThreshold(value);
      }

      public bool GetShowRowNumbers()
      {
         return grid.GetShowRowNumbers();
      }

      public void SetShowRowNumbers(bool value)
      {
         grid.SetShowRowNumbers(value);
      }

      public bool IsSelectionEnabled
      {
         get
         {
            return grid.GetShowCellFocus();
         }
         set
         {
            grid.SetShowCellFocus(value);
         }
      }

      public bool GetShowRowBorders()
      {
         return grid.GetShowRowBorders();
      }

      public void SetShowRowBorders(bool value)
      {
         grid.SetShowRowBorders(value);
      }

      public bool IsRowSelectionEnabled
      {
         get
         {
            return grid.GetShowTreeToggle();
         }
         set
         {
            grid.SetShowTreeToggle(value);
         }
      }

      public bool GetHoverButtons()
      {
         return grid.GetHoverButtons();
      }

      public void SetHoverButtons(bool value)
      {
         grid.SetHoverButtons(value);
      }

      /// <summary>
      /// The 'new' modifier hides FrameworkElement.ContextMenu. WPF's own right-click handling and
      /// any caller holding this control as a FrameworkElement still use the base property, which
      /// this setter never sets. Only callers typed as DataGridControl reach the grid's cell menu.
      /// </summary>
      public new ContextMenu ContextMenu
      {
         get
         {
            return grid.GetCellContextMenu();
         }
         set
         {
            grid.SetCellContextMenu(value);
         }
      }

      public ContextMenu GetContextMenu()
      {
         return grid.GetHeaderContextMenu();
      }

      public void SetContextMenu(ContextMenu value)
      {
         grid.SetHeaderContextMenu(value);
      }

      public string GetTooltip()
      {
         return grid.GetEmptyText();
      }

      public void SetTooltip(string value)
      {
         grid.SetEmptyText(value);
      }

      public string GetHeaderText()
      {
         return grid.GetCursorCellText();
      }

      public string GetCursorColumnName()
      {
         return grid.GetCursorColumnName();
      }

      public void FocusPanel()
      {
         grid.Focus();
      }

      /// <summary>
      /// Resets AdditionalContentType on every column the current selection enumerates. An empty
      /// selection changes nothing.
      /// </summary>
      public void ClearContentTypes()
      {
         // The explicit DataGridColumn type in foreach casts each item. An element of any other
         // type throws InvalidCastException part way through, after earlier columns have already
         // been reset.
         foreach (DataGridColumn item in GetSelection())
         {
            item.AdditionalContentType = ArrowKind.None;
         }
      }

      public void SetAllColumnWidths(int width)
      {
         grid.SetAllColumnWidths(width);
      }

      public void AutoSizeColumn(int first, int second)
      {
         grid.AutoSizeColumn(first, second);
      }

      public int GetFrozenColumnCount()
      {
         return grid.GetVisibleRowCount();
      }

      public int GetFrozenRowCount()
      {
         return grid.GetVisibleColumnCount();
      }

      public int GetVisibleRowCount()
      {
         return grid.GetFirstVisibleRow();
      }

      public int GetVisibleColumnCount()
      {
         return grid.GetLastVisibleRow();
      }

      public int GetFirstVisibleRow()
      {
         return grid.GetFirstVisibleColumn();
      }

      public int GetFirstVisibleColumn()
      {
         return grid.GetLastVisibleColumn();
      }

      public double ZoomFactor
      {
         get
         {
            return grid.GetRowHeight();
         }
         set
         {
            grid.SetRowHeight(value);
         }
      }

      public double GetRowHeightOverride()
      {
         return grid.GetHeaderHeight();
      }

      public double GetActualWidth()
      {
         return grid.ActualWidth;
      }

      public double GetActualHeight()
      {
         return grid.ActualHeight;
      }

      public double GetExtentWidth()
      {
         return grid.ExtentWidth;
      }

      public double GetExtentHeight()
      {
         return grid.ExtentHeight;
      }

      /// <summary>
      /// Reads the grid's own scroll state, which may differ from the viewer's offsets until the
      /// next layout pass.
      /// </summary>
      public double HorizontalOffset => grid.HorizontalOffset;

      public double VerticalOffset => grid.VerticalOffset;

      public double GetColumnWidth(int column)
      {
         return grid.GetColumnOffset(column);
      }

      public double GetRowHeight()
      {
         return grid.ComputeTotalWidth();
      }

      /// <summary>
      /// True if either bar is shown. Both bars use Auto visibility, so the answer reflects the
      /// last layout pass. Before the first layout, neither computed visibility is Visible.
      /// </summary>
      public bool HasScrollBars()
      {
         if (!HasHorizontalScrollBar())
         {
            return HasVerticalScrollBar();
         }
         return true;
      }

      public bool HasHorizontalScrollBar()
      {
         return scrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible;
      }

      public bool HasVerticalScrollBar()
      {
         return scrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible;
      }

      /// <summary>
      /// Returns the system metric whether or not the bar is currently shown. Callers that need the
      /// space actually taken should check HasVerticalScrollBar first.
      /// </summary>
      public double GetVerticalScrollBarWidth()
      {
         return SystemParameters.VerticalScrollBarWidth;
      }

      /// <summary>
      /// Like the vertical width, this is the system metric and does not depend on the bar being
      /// visible.
      /// </summary>
      public double GetHorizontalScrollBarHeight()
      {
         return SystemParameters.HorizontalScrollBarHeight;
      }

      /// <summary>
      /// Adds the handler to mouseDown without a lock. Each pass combines the handler into the list
      /// read at the start of the pass, then stores the result only if the field still holds that
      /// same list. If another thread swapped the field in between, CompareExchange returns the
      /// newer list, and the loop retries with it, so neither update is lost.
      /// </summary>
      public void AddMouseDownHandler(MouseButtonEventHandler handler)
      {
         MouseButtonEventHandler mouseButtonEventHandler = mouseDown;
         MouseButtonEventHandler mouseButtonEventHandler2;
         do
         {
            mouseButtonEventHandler2 = mouseButtonEventHandler;
            // Delegate.Combine with a null handler returns the existing list, so adding null
            // leaves the handler list as it was. Adding the same handler twice makes it run twice.
            MouseButtonEventHandler value2 = (MouseButtonEventHandler)Delegate.Combine(mouseButtonEventHandler2, handler);
            mouseButtonEventHandler = Interlocked.CompareExchange(ref mouseDown, value2, mouseButtonEventHandler2);
         }
         while (mouseButtonEventHandler != mouseButtonEventHandler2);
      }

      /// <summary>
      /// Lock-free removal that uses the same compare-and-retry pattern as AddMouseDownHandler.
      /// </summary>
      public void RemoveMouseDownHandler(MouseButtonEventHandler handler)
      {
         MouseButtonEventHandler mouseButtonEventHandler = mouseDown;
         MouseButtonEventHandler mouseButtonEventHandler2;
         do
         {
            mouseButtonEventHandler2 = mouseButtonEventHandler;
            // Delegate.Remove takes out only the last matching occurrence. If the handler is not
            // in the list, the list comes back unchanged, and the exchange then succeeds without
            // effect.
            MouseButtonEventHandler value2 = (MouseButtonEventHandler)Delegate.Remove(mouseButtonEventHandler2, handler);
            mouseButtonEventHandler = Interlocked.CompareExchange(ref mouseDown, value2, mouseButtonEventHandler2);
         }
         while (mouseButtonEventHandler != mouseButtonEventHandler2);
      }

      /// <summary>
      /// Same compare-and-retry add as AddMouseDownHandler, applied to mouseUp.
      /// </summary>
      public void AddMouseUpHandler(MouseButtonEventHandler handler)
      {
         MouseButtonEventHandler mouseButtonEventHandler = mouseUp;
         MouseButtonEventHandler mouseButtonEventHandler2;
         do
         {
            mouseButtonEventHandler2 = mouseButtonEventHandler;
            MouseButtonEventHandler value2 = (MouseButtonEventHandler)Delegate.Combine(mouseButtonEventHandler2, handler);
            mouseButtonEventHandler = Interlocked.CompareExchange(ref mouseUp, value2, mouseButtonEventHandler2);
         }
         while (mouseButtonEventHandler != mouseButtonEventHandler2);
      }

      /// <summary>
      /// Same compare-and-retry removal as RemoveMouseDownHandler, applied to mouseUp.
      /// </summary>
      public void RemoveMouseUpHandler(MouseButtonEventHandler handler)
      {
         MouseButtonEventHandler mouseButtonEventHandler = mouseUp;
         MouseButtonEventHandler mouseButtonEventHandler2;
         do
         {
            mouseButtonEventHandler2 = mouseButtonEventHandler;
            MouseButtonEventHandler value2 = (MouseButtonEventHandler)Delegate.Remove(mouseButtonEventHandler2, handler);
            mouseButtonEventHandler = Interlocked.CompareExchange(ref mouseUp, value2, mouseButtonEventHandler2);
         }
         while (mouseButtonEventHandler != mouseButtonEventHandler2);
      }

      /// <summary>
      /// Same compare-and-retry add, applied to scrollChanged.
      /// </summary>
      public void AddScrollChangedHandler(ScrollChangedEventHandler handler)
      {
         ScrollChangedEventHandler scrollChangedEventHandler = scrollChanged;
         ScrollChangedEventHandler scrollChangedEventHandler2;
         do
         {
            scrollChangedEventHandler2 = scrollChangedEventHandler;
            ScrollChangedEventHandler value2 = (ScrollChangedEventHandler)Delegate.Combine(scrollChangedEventHandler2, handler);
            scrollChangedEventHandler = Interlocked.CompareExchange(ref scrollChanged, value2, scrollChangedEventHandler2);
         }
         while (scrollChangedEventHandler != scrollChangedEventHandler2);
      }

      /// <summary>
      /// Same compare-and-retry removal, applied to scrollChanged.
      /// </summary>
      public void RemoveScrollChangedHandler(ScrollChangedEventHandler handler)
      {
         ScrollChangedEventHandler scrollChangedEventHandler = scrollChanged;
         ScrollChangedEventHandler scrollChangedEventHandler2;
         do
         {
            scrollChangedEventHandler2 = scrollChangedEventHandler;
            ScrollChangedEventHandler value2 = (ScrollChangedEventHandler)Delegate.Remove(scrollChangedEventHandler2, handler);
            scrollChangedEventHandler = Interlocked.CompareExchange(ref scrollChanged, value2, scrollChangedEventHandler2);
         }
         while (scrollChangedEventHandler != scrollChangedEventHandler2);
      }

      /// <summary>
      /// Same compare-and-retry add, applied to mouseDoubleClick.
      /// </summary>
      public void AddMouseDoubleClickHandler(MouseButtonEventHandler handler)
      {
         MouseButtonEventHandler mouseButtonEventHandler = mouseDoubleClick;
         MouseButtonEventHandler mouseButtonEventHandler2;
         do
         {
            mouseButtonEventHandler2 = mouseButtonEventHandler;
            MouseButtonEventHandler value2 = (MouseButtonEventHandler)Delegate.Combine(mouseButtonEventHandler2, handler);
            mouseButtonEventHandler = Interlocked.CompareExchange(ref mouseDoubleClick, value2, mouseButtonEventHandler2);
         }
         while (mouseButtonEventHandler != mouseButtonEventHandler2);
      }

      /// <summary>
      /// Same compare-and-retry removal, applied to mouseDoubleClick.
      /// </summary>
      public void RemoveMouseDoubleClickHandler(MouseButtonEventHandler handler)
      {
         MouseButtonEventHandler mouseButtonEventHandler = mouseDoubleClick;
         MouseButtonEventHandler mouseButtonEventHandler2;
         do
         {
            mouseButtonEventHandler2 = mouseButtonEventHandler;
            MouseButtonEventHandler value2 = (MouseButtonEventHandler)Delegate.Remove(mouseButtonEventHandler2, handler);
            mouseButtonEventHandler = Interlocked.CompareExchange(ref mouseDoubleClick, value2, mouseButtonEventHandler2);
         }
         while (mouseButtonEventHandler != mouseButtonEventHandler2);
      }

      /// <summary>
      /// The 'new' modifier hides UIElement.OnMouseDown instead of overriding it. WPF's routed
      /// MouseDown therefore never reaches this method, and it runs only when HandleDragStarted
      /// calls it.
      /// </summary>
      protected new virtual void OnMouseDown(MouseButtonEventArgs e)
      {
         // The null-conditional invoke reads the field once. A handler removed on another thread
         // during the call can still run this time, and an empty list raises nothing.
         mouseDown?.Invoke(this, e);
      }

      /// <summary>
      /// Also hides rather than overrides, so only HandleDragCompleted raises mouseUp.
      /// </summary>
      protected new virtual void OnMouseUp(MouseButtonEventArgs e)
      {
         mouseUp?.Invoke(this, e);
      }

      protected virtual void OnScrollChanged(ScrollChangedEventArgs e)
      {
         scrollChanged?.Invoke(this, e);
      }

      /// <summary>
      /// Hides Control.OnMouseDoubleClick. The routed double-click event does not call it; only
      /// HandleGridPreviewMouseDown does.
      /// </summary>
      protected new virtual void OnMouseDoubleClick(MouseButtonEventArgs e)
      {
         mouseDoubleClick?.Invoke(this, e);
      }

      /// <summary>
      /// The MouseButtonEventArgs from the viewer's drag start are passed on unchanged, so the
      /// sender seen by subscribers is this control but the event's source is the viewer's.
      /// </summary>
      private void HandleDragStarted(object sender, MouseButtonEventArgs e)
      {
         OnMouseDown(e);
      }

      private void HandleDragCompleted(object sender, MouseButtonEventArgs e)
      {
         OnMouseUp(e);
      }

      private void HandleScrollChanged(object sender, ScrollChangedEventArgs e)
      {
         OnScrollChanged(e);
      }

      /// <summary>
      /// Runs on the tunnelling preview pass, so subscribers see each press on the grid before the
      /// grid's own MouseDown handlers. If a subscriber sets Handled, those handlers never receive
      /// the press.
      /// </summary>
      private void HandleGridPreviewMouseDown(object sender, MouseButtonEventArgs e)
      {
         OnMouseDoubleClick(e);
      }
   }
}
