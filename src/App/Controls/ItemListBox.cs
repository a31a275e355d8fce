using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace App.Controls
{
  /// <summary>
  /// ItemListBox hosts a VirtualGridCanvas inside a scroll viewer and exposes the majority of the canvas
  /// settings to external clients so they can configure output at runtime and plug in data for display.
  /// </summary>
  internal sealed class ItemListBox : UserControl
  {
    /// <summary>
    /// The canvas is created once in the constructor and is never replaced, so every passthrough
    /// below talks to the same instance.
    /// </summary>
    private VirtualGridCanvas _grid;
    private DragScrollViewer _scrollViewer;
    private string _rowIdColumn = string.Empty;

    /// <summary>
    /// Creates the canvas and wraps it in a scroll viewer that becomes the content of this control.
    /// </summary>
    public ItemListBox()
    {
      // The wrapper itself takes no tab stop, so keyboard focus moves straight to the canvas
      // inside the scroll viewer.
      this.IsTabStop = false;

      // The canvas is given this control as its owner.
      _grid = new VirtualGridCanvas(this);

      _scrollViewer = ControlFactory.CreateScrollViewer(_grid, true);
      // The canvas is linked back to the viewer that hosts it, so offset changes made through the
      // canvas reach the viewer.
      _grid.ScrollOwner = _scrollViewer;

      this.Content = _scrollViewer;
      // FindResource throws if the key cannot be resolved from this control, so the resource must
      // be reachable when the constructor runs.
      this.Background = (Brush)this.FindResource("LightPadding");
    }

    /// <summary>
    /// Returns the property path used to read the selected value.
    /// </summary>
    public string DisplayPath()
    {
      // This can be empty. SelectedValue then falls back to the binding path of the first column.
      return _rowIdColumn;
    }

    /// <summary>
    /// Sets the property path used to read the selected value. When empty, the binding path of the
    /// first column is used instead.
    /// </summary>
    public void DisplayPath(string value)
    {
      _rowIdColumn = value;
    }

    /// <summary>
    /// Takes note of the new focus state of the grid.
    /// </summary>
    protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
    {
      // This runs on both gaining and losing focus within the control, so the canvas layout is
      // refreshed in either direction.
      RefreshFocusState();

      base.OnIsKeyboardFocusWithinChanged(e);
    }

    #region Passthrus

    /// <summary>
    /// Sets the type of the rows in the underlying data source.
    /// </summary>
    public void ItemType(Type value)
    {
      _grid.SetItemType(value);
    }

    /// <summary>
    /// Returns the font family of the canvas.
    /// </summary>
    public string GetFontFamily()
    {
      return _grid.GetFontFamily();
    }

    /// <summary>
    /// Sets the font family of the canvas.
    /// </summary>
    public void SetFontFamily(string value)
    {
      _grid.SetFontFamily(value);
    }

    /// <summary>
    /// Returns the font size of the canvas.
    /// </summary>
    public int GetFontSize()
    {
      return _grid.GetFontSize();
    }

    /// <summary>
    /// Sets the font size of the canvas.
    /// </summary>
    public void SetFontSize(int value)
    {
      _grid.SetFontSize(value);
    }

    /// <summary>
    /// Returns the IList that is displayed in this grid.
    /// </summary>
    public IList Items()
    {
      return _grid.GetItemsSource();
    }

    /// <summary>
    /// Sets the IList that is displayed in this grid.
    /// </summary>
    public void Items(IList value)
    {
      _grid.SetItemsSource(value);
    }

    /// <summary>
    /// Returns the number of items in the canvas.
    /// </summary>
    public int GetItemCount()
    {
      return _grid.GetItemCount();
    }

    /// <summary>
    /// Returns the row height of the canvas.
    /// </summary>
    public double GetRowHeight()
    {
      return _grid.GetRowHeight();
    }

    /// <summary>
    /// Sets the row height of the canvas.
    /// </summary>
    public void SetRowHeight(double value)
    {
      _grid.SetRowHeight(value);
    }

    /// <summary>
    /// Returns the clip height of the canvas.
    /// </summary>
    public double? GetClipHeight()
    {
      return _grid.GetClipHeight();
    }

    /// <summary>
    /// Sets the clip height of the canvas.
    /// </summary>
    public void SetClipHeight(double? value)
    {
      _grid.SetClipHeight(value);
    }

    /// <summary>
    /// Returns the header height of the canvas.
    /// </summary>
    public double GetHeaderHeight()
    {
      return _grid.GetHeaderHeight();
    }

    /// <summary>
    /// Sets the header height of the canvas.
    /// </summary>
    public void SetHeaderHeight(double value)
    {
      _grid.SetHeaderHeight(value);
    }

    /// <summary>
    /// Returns whether the canvas shows its header.
    /// </summary>
    public bool GetShowHeader()
    {
      return _grid.GetShowHeader();
    }

    /// <summary>
    /// Sets whether the canvas shows its header.
    /// </summary>
    public void SetShowHeader(bool value)
    {
      _grid.SetShowHeader(value);
    }

    /// <summary>
    /// Returns the row index of the selected item in the canvas.
    /// </summary>
    public int GetSelectedIndex()
    {
      return _grid.GetSelectedIndex();
    }

    /// <summary>
    /// Sets the row index of the selected item in the canvas.
    /// </summary>
    public void SetSelectedIndex(int value)
    {
      _grid.SetSelectedIndex(value);
    }

    /// <summary>
    /// Returns the value of the display path (or of the first column) for the selected row, or null when
    /// nothing is selected.
    /// </summary>
    public object SelectedValue()
    {
      // The fallback applies only when no path is set and at least one column exists. With no
      // columns, the empty path is passed on to the canvas as it is.
      string path = DisplayPath();
      if (string.IsNullOrEmpty(path) && !Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(Columns()))
      {
        path = Columns()[0].BindingPath();
      }

      // A missing list or a row index of -1 yields null before the canvas is queried. For example,
      // with the path "Name" and row 3 selected, this returns row 3's Name value.
      if (Items() == null || GetSelectedIndex() == -1)
      {
        return null;
      }

      return _grid.GetRowPropertyValue(GetSelectedIndex(), path);
    }

    /// <summary>
    /// Returns the selected value as text, or an empty string when there is none.
    /// </summary>
    public string SelectedText()
    {
      // A null value and a value whose ToString is empty both end up as empty text.
      object value = SelectedValue();
      if (value != null)
      {
        return value.ToString();
      }

      return string.Empty;
    }

    /// <summary>
    /// Returns the selected item of the canvas.
    /// </summary>
    public object SelectedItem()
    {
      return _grid.GetSelectedItem();
    }

    /// <summary>
    /// Sets the selected item of the canvas.
    /// </summary>
    public void SelectedItem(object value)
    {
      _grid.SetSelectedItem(value);
    }

    /// <summary>
    /// Returns true if the selected item is among the selected items. Unless allowMultiple is set, it
    /// also has to be the only selected item.
    /// </summary>
    public bool IsSelected(bool allowMultiple)
    {
      // A null selected item always gives false, even when the set holds items. For example, with
      // the selected item A and the set {A, B}, the result is true only when allowMultiple is set,
      // because the count is 2.
      bool isSelected = SelectedItem() != null && SelectedItems().Contains(SelectedItem());
      if (isSelected && !allowMultiple)
      {
        isSelected = SelectedItems().Count == 1;
      }

      return isSelected;
    }

    /// <summary>
    /// Returns the set of selected items.
    /// </summary>
    public HashSet<object> SelectedItems()
    {
      return _grid.GetSelectedItems();
    }

    /// <summary>
    /// Returns true if any items are selected.
    /// </summary>
    public bool HasSelection()
    {
      // A null set counts the same as an empty one.
      return ((this.SelectedItems() != null)
      && (this.SelectedItems().Any()));
    }

    /// <summary>
    /// Returns the Columns collection.
    /// </summary>
    public ColumnList Columns()
    {
      return _grid.GetColumns();
    }

    /// <summary>
    /// Sets the Columns collection to the specified value.
    /// </summary>
    public void Columns(ColumnList value)
    {
      _grid.SetColumns(value);
    }

    /// <summary>
    /// Replaces the contents of the Columns collection with the specified columns.
    /// </summary>
    public void Columns(List<ColumnDefinition> value)
    {
      // The existing collection is cleared and refilled, not replaced. A null list throws after
      // the clear, which leaves the columns empty.
      this.Columns().Clear();
      foreach (var item in value)
      {
        this.Columns().Add(item);
      }
    }

    /// <summary>
    /// Updates the hover state of the canvas from the mouse position.
    /// </summary>
    public void UpdateHoverFromMouse()
    {
      _grid.UpdateHoverFromMouse();
    }

    /// <summary>
    /// Selects all the rows of the canvas.
    /// </summary>
    public void SelectAll()
    {
      _grid.SelectAll();
    }

    /// <summary>
    /// Clears the selection of the canvas.
    /// </summary>
    public void ClearSelection(bool redraw)
    {
      _grid.ClearSelection(redraw);
    }

    /// <summary>
    /// Returns the total width of all columns.
    /// </summary>
    public double ComputeTotalColumnWidth()
    {
      return _grid.ComputeTotalColumnWidth();
    }

    /// <summary>
    /// Returns the width of the vertical scroll bar as obtained from SystemParameters.
    /// </summary>
    public double ScrollBarWidth()
    {
      // This is the system-wide width, not a size measured from this control's viewer.
      return SystemParameters.VerticalScrollBarWidth;
    }

    /// <summary>
    /// Scrolls the canvas up by one step.
    /// </summary>
    public void ScrollPageUp()
    {
      // The step is the canvas row height. For example, with a row height of 20 and an offset of
      // 100, the new offset is 80. Any clamping is left to the canvas.
      _grid.SetVerticalOffset(_grid.VerticalOffset - this.GetRowHeight());
    }

    /// <summary>
    /// Scrolls the canvas down by one step.
    /// </summary>
    public void ScrollPageDown()
    {
      // The offset moves down by one row height, using the same step as ScrollPageUp.
      _grid.SetVerticalOffset(_grid.VerticalOffset + this.GetRowHeight());
    }

    /// <summary>
    /// Returns the selection mode of the canvas.
    /// </summary>
    public ItemTemplateInfo GetSelectionMode()
    {
      return _grid.GetSelectionMode();
    }

    /// <summary>
    /// Sets the selection mode of the canvas.
    /// </summary>
    public void SetSelectionMode(ItemTemplateInfo value)
    {
      _grid.SetSelectionMode(value);
    }

    /// <summary>
    /// Returns whether a click extends the selection.
    /// </summary>
    public bool GetExtendOnClick()
    {
      return _grid.GetExtendOnClick();
    }

    /// <summary>
    /// Sets whether a click extends the selection.
    /// </summary>
    public void SetExtendOnClick(bool value)
    {
      _grid.SetExtendOnClick(value);
    }

    /// <summary>
    /// Returns whether the focused row is highlighted.
    /// </summary>
    public bool GetFocusRowEnabled()
    {
      return _grid.GetFocusRowEnabled();
    }

    /// <summary>
    /// Sets whether the focused row is highlighted.
    /// </summary>
    public void SetFocusRowEnabled(bool value)
    {
      _grid.SetFocusRowEnabled(value);
    }

    /// <summary>
    /// Returns the property that is searched when typing in the canvas.
    /// </summary>
    public string GetSearchProperty()
    {
      return _grid.GetSearchProperty();
    }

    /// <summary>
    /// Sets the property that is searched when typing in the canvas.
    /// </summary>
    public void SetSearchProperty(string value)
    {
      _grid.SetSearchProperty(value);
    }

    /// <summary>
    /// Gets or sets whether the canvas draws column lines.
    /// </summary>
    public bool ShowColumnLines
    {
      get { return _grid.GetShowColumnLines(); }
      set { _grid.SetShowColumnLines(value); }
    }

    /// <summary>
    /// Gets or sets whether clicking a header sorts the canvas.
    /// </summary>
    public bool SortOnHeaderClick
    {
      get { return _grid.GetSortOnHeaderClick(); }
      set { _grid.SetSortOnHeaderClick(value); }
    }

    /// <summary>
    /// Returns whether several rows can be selected.
    /// </summary>
    public bool GetAllowMultiSelect()
    {
      return _grid.GetAllowMultiSelect();
    }

    /// <summary>
    /// Sets whether several rows can be selected.
    /// </summary>
    public void SetAllowMultiSelect(bool value)
    {
      _grid.SetAllowMultiSelect(value);
    }

    /// <summary>
    /// Returns the number of images per row.
    /// </summary>
    public int GetImageCount()
    {
      return _grid.GetImageCount();
    }

    /// <summary>
    /// Sets the number of images per row.
    /// </summary>
    public void SetImageCount(int value)
    {
      _grid.SetImageCount(value);
    }

    /// <summary>
    /// Returns the size of the row images.
    /// </summary>
    public int GetImageSize()
    {
      return _grid.GetImageSize();
    }

    /// <summary>
    /// Sets the size of the row images.
    /// </summary>
    public void SetImageSize(int value)
    {
      _grid.SetImageSize(value);
    }

    /// <summary>
    /// Returns the cell padding of the canvas.
    /// </summary>
    public double GetCellPadding()
    {
      return _grid.GetCellPadding();
    }

    /// <summary>
    /// Sets the cell padding of the canvas.
    /// </summary>
    public void SetCellPadding(double value)
    {
      _grid.SetCellPadding(value);
    }

    /// <summary>
    /// Returns the gap between row images.
    /// </summary>
    public double GetImageGap()
    {
      return _grid.GetImageGap();
    }

    /// <summary>
    /// Sets the gap between row images.
    /// </summary>
    public void SetImageGap(double value)
    {
      _grid.SetImageGap(value);
    }

    /// <summary>
    /// Returns the text offset of the canvas.
    /// </summary>
    public double GetTextOffset()
    {
      return _grid.GetTextOffset();
    }

    /// <summary>
    /// Sets the text offset of the canvas.
    /// </summary>
    public void SetTextOffset(double value)
    {
      _grid.SetTextOffset(value);
    }

    /// <summary>
    /// Returns the image keys of the canvas.
    /// </summary>
    public string[] GetImageKeys()
    {
      return _grid.GetImageKeys();
    }

    /// <summary>
    /// Sets the image keys of the canvas.
    /// </summary>
    public void SetImageKeys(string[] value)
    {
      _grid.SetImageKeys(value);
    }

    /// <summary>
    /// Clears the items of the canvas.
    /// </summary>
    public void ClearItems(bool clearColumns)
    {
      _grid.ClearItems(clearColumns);
    }

    /// <summary>
    /// Refreshes the layout of the canvas after a focus change.
    /// </summary>
    public void RefreshFocusState()
    {
      _grid.RefreshLayout(true);
    }

    /// <summary>
    /// Sorts the canvas again by its current column.
    /// </summary>
    public void ResortCurrentColumn()
    {
      _grid.ResortCurrentColumn();
    }

    /// <summary>
    /// Returns the func that takes a row index and returns the images of that row.
    /// </summary>
    public Func<int, ImageSource[]> IconProvider()
    {
      return _grid.GetImageProvider();
    }

    /// <summary>
    /// Sets the func that takes a row index and returns the images of that row.
    /// </summary>
    public void IconProvider(Func<int, ImageSource[]> value)
    {
      _grid.SetImageProvider(value);
    }

    /// <summary>
    /// Returns the func that takes a row index and a column index and returns a tooltip.
    /// </summary>
    public Func<int, int, string> GetTooltipProvider()
    {
      return _grid.GetTooltipProvider();
    }

    /// <summary>
    /// Sets the func that takes a row index and a column index and returns a tooltip.
    /// </summary>
    public void SetTooltipProvider(Func<int, int, string> value)
    {
      _grid.SetTooltipProvider(value);
    }

    /// <summary>
    /// Returns the action run with a row index and a column index when a cell is clicked.
    /// </summary>
    public Action<int, int> GetCellClicked()
    {
      return _grid.GetCellClicked();
    }

    /// <summary>
    /// Sets the action run with a row index and a column index when a cell is clicked.
    /// </summary>
    public void SetCellClicked(Action<int, int> value)
    {
      _grid.SetCellClicked(value);
    }

    /// <summary>
    /// Returns the action run with a row index when a row is clicked.
    /// </summary>
    public Action<int> GetRowClicked()
    {
      return _grid.GetRowClicked();
    }

    /// <summary>
    /// Sets the action run with a row index when a row is clicked.
    /// </summary>
    public void SetRowClicked(Action<int> value)
    {
      _grid.SetRowClicked(value);
    }

    /// <summary>
    /// Returns the action run with a row index when a row is activated.
    /// </summary>
    public Action<int> GetRowActivated()
    {
      return _grid.GetRowActivated();
    }

    /// <summary>
    /// Sets the action run with a row index when a row is activated.
    /// </summary>
    public void SetRowActivated(Action<int> value)
    {
      _grid.SetRowActivated(value);
    }

    /// <summary>
    /// Returns the func that decides whether a row can be selected.
    /// </summary>
    public Func<int, bool> GetCanSelectRow()
    {
      return _grid.GetCanSelectRow();
    }

    /// <summary>
    /// Sets the func that decides whether a row can be selected.
    /// </summary>
    public void SetCanSelectRow(Func<int, bool> value)
    {
      _grid.SetCanSelectRow(value);
    }

    /// <summary>
    /// Returns the action run when the row selection has changed.
    /// </summary>
    public Action GetSelectionChanged()
    {
      return _grid.GetSelectionChanged();
    }

    /// <summary>
    /// Sets the action run when the row selection has changed.
    /// </summary>
    public void SetSelectionChanged(Action value)
    {
      _grid.SetSelectionChanged(value);
    }

    /// <summary>
    /// Returns the func that decides whether a row is followed by a divider.
    /// </summary>
    public Func<int, bool> GetRowHasDivider()
    {
      return _grid.GetRowHasDivider();
    }

    /// <summary>
    /// Sets the func that decides whether a row is followed by a divider.
    /// </summary>
    public void SetRowHasDivider(Func<int, bool> value)
    {
      _grid.SetRowHasDivider(value);
    }

    /// <summary>
    /// Returns the context menu of the canvas.
    /// </summary>
    public new ContextMenu ContextMenu()
    {
      return _grid.GetContextMenu();
    }

    /// <summary>
    /// Sets the context menu of the canvas to the specified value.
    /// </summary>
    public new void ContextMenu(ContextMenu value)
    {
      _grid.SetContextMenu(value);
    }

    /// <summary>
    /// Adds a column with the given heading, binding path and width.
    /// </summary>
    public void AddColumn(string colheading, string bindingpath, int width)
    {
      ColumnDefinition col = new ColumnDefinition(colheading, bindingpath, width);
      this.Columns().Add(col);
    }

    /// <summary>
    /// Adds a column with the given heading, binding path, width and text alignment.
    /// </summary>
    public void AddColumn(string colheading, string bindingpath, int width, TextAlignment ta)
    {
      ColumnDefinition col = new ColumnDefinition(colheading, bindingpath, width, ta);
      this.Columns().Add(col);
    }

    /// <summary>
    /// Scrolls the row of the specified object into view. When the canvas does not find the row, it is
    /// redrawn.
    /// </summary>
    public void ScrollItemIntoView(object obj, bool centerIfPossible)
    {
      if (this.Items() != null)
      {
        if (obj != null)
        {
          // An object that is not in the list gives -1, which is still passed to the canvas. A
          // failed scroll then triggers a full redraw.
          int index = this.Items().IndexOf(obj);
          bool indexIsfound = _grid.ScrollRowIntoView(index, centerIfPossible);

          if (!indexIsfound)
          {
            NotifyItemsChanged();
          }
        }
      }
    }

    /// <summary>
    /// Returns true if the mouse is over the selected row.
    /// </summary>
    public bool IsMouseOverSelectedRow()
    {
      return _grid.IsMouseOverSelectedRow();
    }

    /// <summary>
    /// Returns the number of visible rows.
    /// </summary>
    public int VisibleRowCount()
    {
      return _grid.GetVisibleRowCount();
    }

    /// <summary>
    /// Return the value obtained from corresponding ScrollBarVisibility when true.
    /// </summary>
    public bool HasHorizontalScrollBar()
    {
      // Only Auto reads as true, so Visible or Hidden both report false.
      return this._scrollViewer.HorizontalScrollBarVisibility == System.Windows.Controls.ScrollBarVisibility.Auto;
    }

    /// <summary>
    /// Sets the ScrollBarVisibility to use horizontal scroll bar when the value is true.
    /// </summary>
    public void HasHorizontalScrollBar(bool value)
    {
      // False disables horizontal scrolling rather than just hiding the bar, so content wider than
      // the viewer is not reachable sideways.
      _scrollViewer.HorizontalScrollBarVisibility = (value == true) ? System.Windows.Controls.ScrollBarVisibility.Auto :
        System.Windows.Controls.ScrollBarVisibility.Disabled;
    }

    /// <summary>
    /// Returns the message shown when the canvas has no rows.
    /// </summary>
    public string Title()
    {
      return _grid.GetEmptyMessage();
    }

    /// <summary>
    /// Sets the message shown when the canvas has no rows.
    /// </summary>
    public void Title(string value)
    {
      _grid.SetEmptyMessage(value);
    }

    /// <summary>
    /// Sets focus on the canvas.
    /// </summary>
    public void FocusList()
    {
      _grid.Focus();
    }

    /// <summary>
    /// Computes the width of the specified column. Returns -1 if the column is not part of the grid.
    /// </summary>
    public double ColumnWidthOf(ColumnDefinition col, double value)
    {
      int index = this._grid.GetColumns().IndexOf(col);

      // The -1 result can never be a real width, so callers can test for it.
      if (-1 == index) return -1;

      // The index is resolved against the canvas columns, so the same column object must be in
      // that collection.
      return this._grid.ComputeColumnWidth(index, value);
    }

    /// <summary>
    /// Computes the width of the column at the specified index.
    /// </summary>
    public double ComputeColumnWidth(int columnIndex, double maxWidth)
    {
      return _grid.ComputeColumnWidth(columnIndex, maxWidth);
    }

    /// <summary>
    /// Adds an item to the canvas.
    /// </summary>
    public void AddItem(object item, bool selectItem, bool clearPreviousSelection, bool scrollIntoView, bool makeCurrent)
    {
      _grid.AddItem(item, selectItem, clearPreviousSelection, scrollIntoView, makeCurrent);
    }

    /// <summary>
    /// Removes an item from the canvas.
    /// </summary>
    public void RemoveItem(object item, bool redraw)
    {
      _grid.RemoveItem(item, redraw);
    }

    /// <summary>
    /// Replaces an item of the canvas with another one.
    /// </summary>
    public void ReplaceItem(object originalItem, object newItem, bool redraw)
    {
      _grid.ReplaceItem(originalItem, newItem, redraw);
    }

    /// <summary>
    /// Queries the column value for a row by passing it through to the canvas.
    /// </summary>
    public object GetItemValue(object rowTag, string colName)
    {
      // The row is identified by the object itself, not by an index.
      return _grid.GetPropertyValue(rowTag, colName);
    }

    /// <summary>
    /// Redraws the canvas.
    /// </summary>
    public void NotifyItemsChanged()
    {
      // A redraw repaints the canvas from its current items and settings.
      _grid.RedrawVisual();
    }

    /// <summary>
    /// Clears the sort indicators of the canvas.
    /// </summary>
    public void ClearSortIndicators()
    {
      _grid.ClearSortIndicators();
    }

    /// <summary>
    /// Returns true if the selected item can be moved up.
    /// </summary>
    public bool CanMoveItemUp()
    {
      return _grid.CanMoveItemUp();
    }

    /// <summary>
    /// Returns true if the selected item can be moved down.
    /// </summary>
    public bool CanMoveItemDown()
    {
      return _grid.CanMoveItemDown();
    }

    /// <summary>
    /// Moves the selected item up.
    /// </summary>
    public void MoveItemUp()
    {
      _grid.MoveItemUp();
    }

    /// <summary>
    /// Moves the selected item down.
    /// </summary>
    public void MoveItemDown()
    {
      _grid.MoveItemDown();
    }
    #endregion
  }
}
