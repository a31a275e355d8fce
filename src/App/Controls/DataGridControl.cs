/*
 * Wraps a grid canvas in a drag-scroll viewer and turns this user control into a thin front for
 * that grid. Most public members pass straight through to the grid, sometimes under another name.
 * A few answer from the viewer or from system settings instead. The constructor wires the viewer's
 * two scroll-bar mouse-downs, its scroll changes and the grid's preview mouse-down into private
 * handlers. Each handler calls a protected virtual raiser, which invokes a delegate list that
 * hosts change only through the lock-free Add/Remove pairs at the end of the class.
 */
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
   /// Get/Set methods or properties. It re-raises the mouse-downs on the viewer's two scroll
   /// bars, the viewer's scroll changes and the grid's preview mouse down, through four handler
   /// lists that hosts join with the Add/Remove methods below.
   /// </summary>
   internal class DataGridControl : UserControl
   {
      /// <summary>
      /// The grid that holds all cell, column, cursor, colour and callback state; this control
      /// keeps no copy of any of it.
      /// </summary>
      private GridCanvas grid;
      /// <summary>
      /// The scroll viewer that hosts the grid and is set as this control's Content; the scroll-bar
      /// queries read it directly.
      /// </summary>
      private DragScrollViewer scrollViewer;
      /// <summary>
      /// Subscriber lists for the four forwarded events. Each starts as null and changes only
      /// through its Add/Remove pair, which swaps in a whole new delegate rather than editing the
      /// old one.
      /// </summary>
      private MouseButtonEventHandler primaryScrollBarMouseDown;
      private MouseButtonEventHandler secondaryScrollBarMouseDown;
      private ScrollChangedEventHandler scrollChanged;
      private MouseButtonEventHandler gridPreviewMouseDown;

      public DataGridControl()
      {
         // The user control itself is skipped in tab order, so keyboard focus lands on the grid;
         // FocusPanel sets it there directly.
         IsTabStop = false;
         // The grid is built first and is given this control, because the viewer below is created
         // around it.
         grid = new GridCanvas(this);
         // Both scroll bars are Auto, so they appear only when the grid's extent exceeds the
         // viewport; HasHorizontalScrollBar and HasVerticalScrollBar read the result of that
         // choice.
         scrollViewer = ControlFactory.CreateScrollViewer(grid, true, null, ScrollBarVisibility.Auto, ScrollBarVisibility.Auto);
         // These subscriptions are the only source of the forwarded events; without them the
         // Add*Handler lists would never be invoked.
         scrollViewer.AddPrimaryScrollBarMouseDownHandler(HandlePrimaryScrollBarMouseDown);
         scrollViewer.AddSecondaryScrollBarMouseDownHandler(HandleSecondaryScrollBarMouseDown);
         scrollViewer.ScrollChanged += HandleScrollChanged;
         // The grid gets a back-reference to the viewer as its scroll owner, in addition to being
         // its content.
         grid.ScrollOwner = scrollViewer;
         // The preview (tunnelling) event fires before the grid's own mouse-down handling, so
         // subscribers see clicks even if the grid later marks them handled.
         grid.PreviewMouseDown += HandleGridPreviewMouseDown;
         Content = scrollViewer;
         // FindResource throws when no resource matches the looked-up key, so construction fails
         // instead of leaving a default background.
         this.Background = (Brush)FindResource(ResourceStrings.GetString(1641164403));
      }

      public void ResetPanel()
      {
         // Public ResetPanel maps to the grid's RefreshView; the names differ but nothing else is
         // done here.
         grid.RefreshView();
      }

      public void ResetView(bool clearColumns, bool refresh)
      {
         grid.ResetView(clearColumns, refresh);
      }

      public bool EnsureCellVisible(int column, int row)
      {
         // The bool comes straight from the grid; this method adds no bounds check on column or
         // row.
         return grid.EnsureCellVisible(column, row);
      }

      public void SetScrollOffset(Point offset)
      {
         // Splits the point into separate X and Y values because the grid takes two doubles.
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

      public ColumnCollection GetColumns()
      {
         return grid.GetColumns();
      }

      /// <summary>
      /// The columns are handed to this control before they are handed to the grid.
      /// </summary>
      public void SetColumns(ColumnCollection value)
      {
         // SetDataGrid runs before the grid sees the collection, so the columns already point at
         // this control when the grid takes them. A null value throws here, before the grid is
         // touched.
         value.SetDataGrid(this);
         grid.SetColumns(value);
      }

      public string GetFontFamilyName()
      {
         return grid.GetFontFamilyName();
      }

      public void SetFontFamilyName(string value)
      {
         grid.SetFontFamilyName(value);
      }

      public int GetFontSize()
      {
         return grid.GetFontSize();
      }

      public void SetFontSize(int value)
      {
         grid.SetFontSize(value);
      }

      public int GetItemCount()
      {
         // The item count is the grid's row count; setting one sets the other.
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

      public bool HasColumnSelection()
      {
         // Returns the grid's general HasSelection result, even though this method is named for
         // column selection.
         return grid.HasSelection();
      }

      public bool HasMultipleSelection()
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
         // The formatter maps two ints to cell text, alignment and two brushes. It is stored on
         // the grid as its cell text provider, and the getter returns whatever delegate the grid
         // holds.
         return grid.GetCellTextProvider();
      }

      public void SetCellFormatter(Func<int, int, Tuple<string, System.Windows.TextAlignment, System.Windows.Media.Brush, System.Windows.Media.Brush>> value)
      {
         grid.SetCellTextProvider(value);
      }

      public Func<int, int, bool> GetCellHighlightProvider()
      {
         // Highlight, header-brush, resize, selection and event callbacks below are all held by
         // the grid; passing null replaces any earlier delegate rather than removing one of
         // several.
         return grid.GetCellHighlightProvider();
      }

      public void SetCellHighlightProvider(Func<int, int, bool> value)
      {
         grid.SetCellHighlightProvider(value);
      }

      public Func<int, System.Windows.Media.Brush> GetHeaderBrushProvider()
      {
         return grid.GetHeaderBrushProvider();
      }

      public void SetHeaderBrushProvider(Func<int, System.Windows.Media.Brush> value)
      {
         grid.SetHeaderBrushProvider(value);
      }

      public Action<int, int> GetOnColumnResizing()
      {
         return grid.GetOnColumnResizing();
      }

      public void SetOnColumnResizing(Action<int, int> value)
      {
         grid.SetOnColumnResizing(value);
      }

      public Action<int, int> GetOnColumnResized()
      {
         return grid.GetOnColumnResized();
      }

      public void SetOnColumnResized(Action<int, int> value)
      {
         grid.SetOnColumnResized(value);
      }

      public Func<int, int, bool> GetCanChangeSelection()
      {
         return grid.GetCanChangeSelection();
      }

      public void SetCanChangeSelection(Func<int, int, bool> value)
      {
         grid.SetCanChangeSelection(value);
      }

      public Action GetOnActiveCellChanged()
      {
         return grid.GetOnActiveCellChanged();
      }

      public void SetOnActiveCellChanged(Action value)
      {
         grid.SetOnActiveCellChanged(value);
      }

      public Action GetOnSelectionSetChanged()
      {
         return grid.GetOnSelectionSetChanged();
      }

      public void SetOnSelectionSetChanged(Action value)
      {
         grid.SetOnSelectionSetChanged(value);
      }

      public Action<int> GetOnHeaderClicked()
      {
         return grid.GetOnHeaderClicked();
      }

      public void SetOnHeaderClicked(Action<int> value)
      {
         grid.SetOnHeaderClicked(value);
      }

      public Action<int> GetOnHeaderDoubleClicked()
      {
         return grid.GetOnHeaderDoubleClicked();
      }

      public void SetOnHeaderDoubleClicked(Action<int> value)
      {
         grid.SetOnHeaderDoubleClicked(value);
      }

      public Action GetOnCellActivated()
      {
         return grid.GetOnCellActivated();
      }

      public void SetOnCellActivated(Action value)
      {
         grid.SetOnCellActivated(value);
      }

      public Action GetCellCallback()
      {
         // Returns the grid's background double-click handler; the setter below replaces that same
         // handler.
         return grid.GetOnBackgroundDoubleClicked();
      }

      public void SetCellCallback(Action value)
      {
         grid.SetOnBackgroundDoubleClicked(value);
      }

      public Func<List<int>, System.Collections.IEnumerable> GetDragDataProvider()
      {
         // The drag provider receives a list of ints and returns the enumerable supplied to the
         // grid for dragging.
         return grid.GetDragDataProvider();
      }

      public void SetDragDataProvider(Func<List<int>, System.Collections.IEnumerable> value)
      {
         grid.SetDragDataProvider(value);
      }

      public Action<List<DataGridColumn>, int> GetColumnDropHandler()
      {
         // The drop handler receives the dropped DataGridColumn objects together with an int.
         return grid.GetColumnDropHandler();
      }

      public void SetColumnDropHandler(Action<List<DataGridColumn>, int> value)
      {
         grid.SetColumnDropHandler(value);
      }

      public Action GetOnDragStarting()
      {
         return grid.GetOnDragStarting();
      }

      public void SetOnDragStarting(Action value)
      {
         grid.SetOnDragStarting(value);
      }

      public Action GetOnDragCompleted()
      {
         return grid.GetOnDragCompleted();
      }

      public void SetOnDragCompleted(Action value)
      {
         grid.SetOnDragCompleted(value);
      }

      public Func<int, bool> GetChildIndicatorProvider()
      {
         return grid.GetChildIndicatorProvider();
      }

      public void SetChildIndicatorProvider(Func<int, bool> value)
      {
         grid.SetChildIndicatorProvider(value);
      }

      public Action<int> GetOnTreeToggleClicked()
      {
         return grid.GetOnTreeToggleClicked();
      }

      public void SetOnTreeToggleClicked(Action<int> value)
      {
         grid.SetOnTreeToggleClicked(value);
      }

      public Action<DrawingContext, int, int, Rect> GetCellRenderer()
      {
         // The renderer receives the drawing context, two ints and the cell rectangle; it is
         // forwarded as is.
         return grid.GetCellRenderer();
      }

      public void SetCellRenderer(Action<DrawingContext, int, int, Rect> value)
      {
         grid.SetCellRenderer(value);
      }

      /// <summary>
      /// Colour getters and setters below each map to one grid colour; GetGridColor and
      /// SetGridColor use the grid's grid-line colour.
      /// </summary>
      public Color GetBackgroundColor()
      {
         return grid.GetBackgroundColor();
      }

      public void SetBackgroundColor(Color value)
      {
         grid.SetBackgroundColor(value);
      }

      public Color GetRangeSelectionColor()
      {
         return grid.GetRangeSelectionColor();
      }

      public void SetRangeSelectionColor(Color value)
      {
         grid.SetRangeSelectionColor(value);
      }

      public Color GetTextColor()
      {
         return grid.GetTextColor();
      }

      public void SetTextColor(Color value)
      {
         grid.SetTextColor(value);
      }

      public Color GetRowBackgroundColor()
      {
         return grid.GetRowBackgroundColor();
      }

      public void SetRowBackgroundColor(Color value)
      {
         grid.SetRowBackgroundColor(value);
      }

      public Color GetHeaderTextColor()
      {
         return grid.GetHeaderTextColor();
      }

      public void SetHeaderTextColor(Color value)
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

      public Color GetIconColor()
      {
         return grid.GetIconColor();
      }

      public void SetIconColor(Color value)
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

      public Color GetSelectedHeaderColor()
      {
         return grid.GetSelectedHeaderColor();
      }

      public void SetSelectedHeaderColor(Color value)
      {
         grid.SetSelectedHeaderColor(value);
      }

      public Color GetCursorCellColor()
      {
         return grid.GetCursorCellColor();
      }

      public void SetCursorCellColor(Color value)
      {
         grid.SetCursorCellColor(value);
      }

      public Color GetSelectedCellColor()
      {
         return grid.GetSelectedCellColor();
      }

      public void SetSelectedCellColor(Color value)
      {
         grid.SetSelectedCellColor(value);
      }

      public Color GetActiveHeaderTextColor()
      {
         return grid.GetActiveHeaderTextColor();
      }

      public void SetActiveHeaderTextColor(Color value)
      {
         grid.SetActiveHeaderTextColor(value);
      }

      public Color GetCursorCellTextColor()
      {
         return grid.GetCursorCellTextColor();
      }

      public void SetCursorCellTextColor(Color value)
      {
         grid.SetCursorCellTextColor(value);
      }

      public bool IsSorted()
      {
         // Returns the grid's allow-deselect flag, and SetSorted writes that same flag, so
         // "sorted" here and "allow deselect" in the grid name one setting.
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

      /// <summary>
      /// Exposed as a property, unlike most neighbouring settings, but it still only reads and
      /// writes the grid.
      /// </summary>
      public bool ShowCellFocus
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

      public bool ShowTreeToggle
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
      /// The new modifier hides UserControl.ContextMenu. Code that holds this control as
      /// DataGridControl reaches the grid's cell menu, but code that holds it as a FrameworkElement
      /// reads and writes the base property instead.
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

      public ContextMenu GetHeaderContextMenu()
      {
         return grid.GetHeaderContextMenu();
      }

      public void SetHeaderContextMenu(ContextMenu value)
      {
         grid.SetHeaderContextMenu(value);
      }

      public string GetEmptyText()
      {
         return grid.GetEmptyText();
      }

      public void SetEmptyText(string value)
      {
         grid.SetEmptyText(value);
      }

      public string GetCursorCellText()
      {
         return grid.GetCursorCellText();
      }

      public string GetCursorColumnName()
      {
         return grid.GetCursorColumnName();
      }

      public void FocusPanel()
      {
         // Focuses the inner grid rather than this control, which is not a tab stop.
         grid.Focus();
      }

      /// <summary>
      /// Resets AdditionalContentType on every column of the grid. With no columns, nothing
      /// changes.
      /// </summary>
      public void ClearContentTypes()
      {
         // Each column object is changed in place; the collection itself is not replaced or
         // reordered.
         foreach (DataGridColumn item in GetColumns())
         {
            item.AdditionalContentType = ArrowKind.None;
         }
      }

      public void SetAllColumnWidths(int width)
      {
         grid.SetAllColumnWidths(width);
      }

      public void AutoSizeColumn(int column, int maxWidth)
      {
         grid.AutoSizeColumn(column, maxWidth);
      }

      public int GetVisibleRowCount()
      {
         // Visible-range queries come from the grid, which measures them against its own current
         // viewport.
         return grid.GetVisibleRowCount();
      }

      public int GetVisibleColumnCount()
      {
         return grid.GetVisibleColumnCount();
      }

      public int GetFirstVisibleRow()
      {
         return grid.GetFirstVisibleRow();
      }

      public int GetLastVisibleRow()
      {
         return grid.GetLastVisibleRow();
      }

      public int GetFirstVisibleColumn()
      {
         return grid.GetFirstVisibleColumn();
      }

      public int GetLastVisibleColumn()
      {
         return grid.GetLastVisibleColumn();
      }

      public double RowHeight
      {
         get
         {
            // The row height lives only on the grid; this property neither caches nor checks it.
            return grid.GetRowHeight();
         }
         set
         {
            grid.SetRowHeight(value);
         }
      }

      public double GetHeaderHeight()
      {
         return grid.GetHeaderHeight();
      }

      public double GetActualWidth()
      {
         // Reports the grid's rendered width, not this control's, so space taken by a visible
         // scroll bar is not included.
         return grid.ActualWidth;
      }

      public double GetActualHeight()
      {
         return grid.ActualHeight;
      }

      public double GetExtentWidth()
      {
         // The extent is the grid's full scrollable size; comparing it with the actual size shows
         // how far the content overflows.
         return grid.ExtentWidth;
      }

      public double GetExtentHeight()
      {
         return grid.ExtentHeight;
      }

      /// <summary>
      /// Scroll offsets are read from the grid, and changes go through SetScrollOffset or the
      /// ScrollTo methods.
      /// </summary>
      public double HorizontalOffset => grid.HorizontalOffset;

      public double VerticalOffset => grid.VerticalOffset;

      public double GetColumnOffset(int column)
      {
         return grid.GetColumnOffset(column);
      }

      public double ComputeTotalWidth()
      {
         return grid.ComputeTotalWidth();
      }

      public bool HasScrollBars()
      {
         // True when either bar is shown. With only a vertical bar the first test fails and the
         // second returns true; with neither bar both fail and the result is false.
         if (!HasHorizontalScrollBar())
         {
            return HasVerticalScrollBar();
         }
         return true;
      }

      public bool HasHorizontalScrollBar()
      {
         // Reads the computed visibility, which is the viewer's resolved Auto setting, not the
         // Auto value requested in the constructor.
         return scrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible;
      }

      public bool HasVerticalScrollBar()
      {
         return scrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible;
      }

      public double GetVerticalScrollBarWidth()
      {
         // The system-wide scroll bar width is returned whether or not this viewer shows a
         // vertical bar; pair it with HasVerticalScrollBar when reserving space.
         return SystemParameters.VerticalScrollBarWidth;
      }

      public double GetHorizontalScrollBarHeight()
      {
         return SystemParameters.HorizontalScrollBarHeight;
      }

      /// <summary>
      /// Adds the handler to primaryScrollBarMouseDown without a lock. Each pass combines the
      /// handler into the list read at the start of the pass, then stores the result only if the
      /// field still holds that same list. If another thread swapped the field in between,
      /// CompareExchange returns the newer list, and the loop retries with it, so neither update
      /// is lost.
      /// </summary>
      public void AddPrimaryScrollBarMouseDownHandler(MouseButtonEventHandler handler)
      {
         // Reading the field once before the loop gives the first expected value; each failed
         // exchange then hands back the newer one.
         MouseButtonEventHandler current = primaryScrollBarMouseDown;
         MouseButtonEventHandler expected;
         do
         {
            expected = current;
            // Combine with a null list returns the handler on its own, so the first subscriber
            // needs no special case.
            MouseButtonEventHandler combined = (MouseButtonEventHandler)Delegate.Combine(expected, handler);
            current = Interlocked.CompareExchange(ref primaryScrollBarMouseDown, combined, expected);
         }
         while (current != expected);
      }

      /// <summary>
      /// Lock-free removal that uses the same compare-and-retry pattern as
      /// AddPrimaryScrollBarMouseDownHandler.
      /// </summary>
      public void RemovePrimaryScrollBarMouseDownHandler(MouseButtonEventHandler handler)
      {
         MouseButtonEventHandler current = primaryScrollBarMouseDown;
         MouseButtonEventHandler expected;
         do
         {
            expected = current;
            // Delegate.Remove takes out the last matching entry. If the handler is absent the list
            // comes back unchanged, and removing the only entry yields null.
            MouseButtonEventHandler remaining = (MouseButtonEventHandler)Delegate.Remove(expected, handler);
            current = Interlocked.CompareExchange(ref primaryScrollBarMouseDown, remaining, expected);
         }
         while (current != expected);
      }

      /// <summary>
      /// Same compare-and-retry add as AddPrimaryScrollBarMouseDownHandler, applied to
      /// secondaryScrollBarMouseDown.
      /// </summary>
      public void AddSecondaryScrollBarMouseDownHandler(MouseButtonEventHandler handler)
      {
         MouseButtonEventHandler current = secondaryScrollBarMouseDown;
         MouseButtonEventHandler expected;
         do
         {
            expected = current;
            MouseButtonEventHandler combined = (MouseButtonEventHandler)Delegate.Combine(expected, handler);
            current = Interlocked.CompareExchange(ref secondaryScrollBarMouseDown, combined, expected);
         }
         while (current != expected);
      }

      /// <summary>
      /// Same compare-and-retry removal as RemovePrimaryScrollBarMouseDownHandler, applied to
      /// secondaryScrollBarMouseDown.
      /// </summary>
      public void RemoveSecondaryScrollBarMouseDownHandler(MouseButtonEventHandler handler)
      {
         MouseButtonEventHandler current = secondaryScrollBarMouseDown;
         MouseButtonEventHandler expected;
         do
         {
            expected = current;
            MouseButtonEventHandler remaining = (MouseButtonEventHandler)Delegate.Remove(expected, handler);
            current = Interlocked.CompareExchange(ref secondaryScrollBarMouseDown, remaining, expected);
         }
         while (current != expected);
      }

      /// <summary>
      /// Joins the scroll-changed list with the same compare-and-retry add; adding one handler
      /// twice puts it in the list twice, so it runs twice per scroll change.
      /// </summary>
      public void AddScrollChangedHandler(ScrollChangedEventHandler handler)
      {
         ScrollChangedEventHandler current = scrollChanged;
         ScrollChangedEventHandler expected;
         do
         {
            expected = current;
            ScrollChangedEventHandler combined = (ScrollChangedEventHandler)Delegate.Combine(expected, handler);
            current = Interlocked.CompareExchange(ref scrollChanged, combined, expected);
         }
         while (current != expected);
      }

      /// <summary>
      /// Removes one occurrence from the scroll-changed list by compare-and-retry; a handler added
      /// twice needs two removals.
      /// </summary>
      public void RemoveScrollChangedHandler(ScrollChangedEventHandler handler)
      {
         ScrollChangedEventHandler current = scrollChanged;
         ScrollChangedEventHandler expected;
         do
         {
            expected = current;
            ScrollChangedEventHandler remaining = (ScrollChangedEventHandler)Delegate.Remove(expected, handler);
            current = Interlocked.CompareExchange(ref scrollChanged, remaining, expected);
         }
         while (current != expected);
      }

      /// <summary>
      /// Same compare-and-retry add, applied to gridPreviewMouseDown.
      /// </summary>
      public void AddGridPreviewMouseDownHandler(MouseButtonEventHandler handler)
      {
         MouseButtonEventHandler current = gridPreviewMouseDown;
         MouseButtonEventHandler expected;
         do
         {
            expected = current;
            MouseButtonEventHandler combined = (MouseButtonEventHandler)Delegate.Combine(expected, handler);
            current = Interlocked.CompareExchange(ref gridPreviewMouseDown, combined, expected);
         }
         while (current != expected);
      }

      /// <summary>
      /// Same compare-and-retry removal, applied to gridPreviewMouseDown.
      /// </summary>
      public void RemoveGridPreviewMouseDownHandler(MouseButtonEventHandler handler)
      {
         MouseButtonEventHandler current = gridPreviewMouseDown;
         MouseButtonEventHandler expected;
         do
         {
            expected = current;
            MouseButtonEventHandler remaining = (MouseButtonEventHandler)Delegate.Remove(expected, handler);
            current = Interlocked.CompareExchange(ref gridPreviewMouseDown, remaining, expected);
         }
         while (current != expected);
      }

      /// <summary>
      /// Runs only when HandlePrimaryScrollBarMouseDown calls it.
      /// </summary>
      protected virtual void RaisePrimaryScrollBarMouseDown(MouseButtonEventArgs e)
      {
         // The null-conditional call reads the field once, so a removal that sets it to null on
         // another thread cannot cause a null dereference between the check and the call.
         primaryScrollBarMouseDown?.Invoke(this, e);
      }

      /// <summary>
      /// Runs only when HandleSecondaryScrollBarMouseDown calls it.
      /// </summary>
      protected virtual void RaiseSecondaryScrollBarMouseDown(MouseButtonEventArgs e)
      {
         secondaryScrollBarMouseDown?.Invoke(this, e);
      }

      /// <summary>
      /// Subclasses that override this without calling the base version stop scroll changes from
      /// reaching subscribers.
      /// </summary>
      protected virtual void OnScrollChanged(ScrollChangedEventArgs e)
      {
         scrollChanged?.Invoke(this, e);
      }

      /// <summary>
      /// Runs only when HandleGridPreviewMouseDown calls it.
      /// </summary>
      protected virtual void RaiseGridPreviewMouseDown(MouseButtonEventArgs e)
      {
         // Subscribers get this control as sender, although the click arrived on the inner grid.
         gridPreviewMouseDown?.Invoke(this, e);
      }

      /// <summary>
      /// The MouseButtonEventArgs from the viewer's primary scroll bar mouse-down are passed on
      /// unchanged, so the sender seen by subscribers is this control but the event's source is
      /// the viewer's.
      /// </summary>
      private void HandlePrimaryScrollBarMouseDown(object sender, MouseButtonEventArgs e)
      {
         RaisePrimaryScrollBarMouseDown(e);
      }

      private void HandleSecondaryScrollBarMouseDown(object sender, MouseButtonEventArgs e)
      {
         // Forwards the secondary scroll bar's mouse-down with its arguments unchanged, as the
         // primary handler does.
         RaiseSecondaryScrollBarMouseDown(e);
      }

      private void HandleScrollChanged(object sender, ScrollChangedEventArgs e)
      {
         // The viewer's ScrollChangedEventArgs, with their offset and extent changes, reach
         // subscribers unchanged under this control as sender.
         OnScrollChanged(e);
      }

      private void HandleGridPreviewMouseDown(object sender, MouseButtonEventArgs e)
      {
         // Setting Handled in a subscriber marks the shared arguments, so it affects the rest of
         // the grid's own routing of that mouse-down.
         RaiseGridPreviewMouseDown(e);
      }
   }
}
