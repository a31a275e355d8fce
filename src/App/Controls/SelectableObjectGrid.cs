/*
 * A grid over a plain IList of objects. It draws each cell by reading a property of the row's
 * object, sorts the list in place when a header is clicked, moves the cursor to a row matching
 * typed text, and keeps a set of checked items. The base control calls back through delegates
 * registered in the constructor: GetCellContent for each cell, OnColumnHeaderClicked for sorting,
 * and IsRowChecked and ToggleRowCheck for the row indicator. With no selection filter the grid is
 * in check mode, and Space or the toggle adds or removes the current row's object. With a filter
 * set, the indicator shows the filter's result and toggling only calls the selection callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts.Util;
using Morph.Controls.DataGrid;

namespace App.Controls
{
  /// <summary>
  /// オブジェクトリストを表示するためのデータグリッド
  /// </summary>
  internal sealed class SelectableObjectGrid : DataGridControl
  {
    #region 1]フィールド
    /// <summary>
    /// The caller's list itself. SortByColumn reorders it in place, so the caller sees the new
    /// order too.
    /// </summary>
    System.Collections.IList items;
    bool sortingEnabled = true;
    /// <summary>
    /// An empty value turns off prefix search.
    /// </summary>
    string typeAheadProperty = string.Empty;
    /// <summary>
    /// Null until SetItemType is called. Until then, property reads fall back to ReflectionUtil.
    /// </summary>
    FastPropertyGetter propertyGetter;
    /// <summary>
    /// Null means check mode; any non-null filter replaces checking with this per-item test.
    /// </summary>
    System.Func<object, bool> selectionFilter;
    System.Action<object> selectionCallback;
    /// <summary>
    /// Membership uses the items' own Equals and GetHashCode. SetSelectedItems can swap in another
    /// set, or null, which HasSelection checks.
    /// </summary>
    HashSet<object> selectedItems = new HashSet<object>();
    /// <summary>
    /// All five brushes are loaded and frozen in the constructor, before any cell is drawn.
    /// </summary>
    System.Windows.Media.Brush emptyValueBrush;
    System.Windows.Media.Brush focusedCurrentCellBrush;
    System.Windows.Media.Brush focusedCurrentRowBrush;
    System.Windows.Media.Brush unfocusedCurrentCellBrush;
    System.Windows.Media.Brush unfocusedCurrentRowBrush;
    #endregion

    #region R2ライフサイクル
    /// <summary>
    /// デフォルトコンストラクタ
    /// </summary>
    public SelectableObjectGrid()
    {
      //リソース設定
      LoadBrushes();

      //内部的なイベント登録
      SetCellFormatter(this.GetCellContent);
      // A header click sorts by that column.
      SetOnHeaderClicked(this.OnColumnHeaderClicked);
      // The row indicator asks whether the row is checked.
      SetChildIndicatorProvider(this.IsRowChecked);
      // Clicking the row indicator toggles that row.
      SetOnTreeToggleClicked(this.ToggleRowCheck);

      // Every text input reaching this grid goes to prefix search and is marked handled.
      System.Windows.Input.TextCompositionManager.AddTextInputHandler(this, new System.Windows.Input.TextCompositionEventHandler(this.HandleTextInput));
    }
    /// <summary>
    /// キー押下時のイベントハンドラ(チェック機能使用時はSpace押下でチェックを切り替える)
    /// </summary>
    protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
    {
      // スペースキーが押下された場合
      if (GetCursorRow().IsBetween((0), (GetItemCount() - 1)) && e.Key == System.Windows.Input.Key.Space)
      {
        // Space is handled only when the cursor row lies within 0 to count-1. The object is read
        // before the toggle, so the callback gets the same object.
        object data = items[GetCursorRow()];
        // チェック機能が有効な場合
        if (IsCheckMode())
        {
          // カレントのチェックを切り替える
          if (GetSelectedItems().Contains(items[GetCursorRow()]))
          {
            GetSelectedItems().Remove(items[GetCursorRow()]);
          }
          else
          {
            GetSelectedItems().Add(items[GetCursorRow()]);
          }
        }
        // The callback runs in both modes, after any change to the set.
        GetSelectionCallback()?.Invoke(data);

        // 強制的に再描画
        ResetPanel();
        // ハンドル完了
        e.Handled = true;
      }

      // 基底メソッドへ反映する
      base.OnPreviewKeyDown(e);
    }
    /// <summary>
    /// フォーカス取得・喪失時のイベントハンドラ
    /// </summary>
    protected override void OnIsKeyboardFocusWithinChanged(System.Windows.DependencyPropertyChangedEventArgs e)
    {
      // 強制的に再描画
      this.ResetPanel();

      // Cell and row brushes depend on IsKeyboardFocusWithin, so every cell is redrawn when focus
      // enters or leaves.
      base.OnIsKeyboardFocusWithinChanged(e);
    }
    #endregion

    #region P3プロパティ
    /// <summary>
    /// 高速アクセサを設定します。
    /// </summary>
    public void SetItemType(System.Type itemType)
    {
      // Every later property read goes through this getter for the given type, instead of
      // reflection.
      this.propertyGetter = new FastPropertyGetter(itemType);
    }
    /// <summary>
    /// ObjectDataGridのカラムを追加します。
    /// </summary>
    public ObjectGridColumn AddColumn(string name, string propertyName, int width, System.Windows.TextAlignment alignment, string sortPropertyName)
    {
      // Columns are appended, so the new column's index is the previous column count.
      ObjectGridColumn column = new ObjectGridColumn(name, propertyName, width, alignment, sortPropertyName);
      GetColumns().Add(column);
      return column;
    }
    /// <summary>
    /// ItemsSourceを取得します。
    /// </summary>
    public System.Collections.IList GetItems()
    {
      return items;
    }
    /// <summary>
    /// ItemsSourceを設定します。
    /// </summary>
    public void SetItems(System.Collections.IList newItems)
    {
      // This is a reference comparison. Passing the same list again keeps the checks, while a
      // different list clears them. The cursor is reset to -1 either way.
      bool changed = (this.items != newItems);
      items = newItems;
      // A null list shows as zero rows.
      SetItemCount(items != null ? items.Count : 0);

      if (changed)
      {
        GetSelectedItems().Clear();
      }

      SetCursor((-1), (-1));
    }
    /// <summary>
    /// カレントを取得します。
    /// </summary>
    public object GetSelectedItem()
    {
      // Returns null for a null or empty list, or when no row is current.
      if (CollectionUtil.IsListNullOrEmpty((GetItems())) || GetCursorRow().IsBetween((0), (GetItemCount() - 1)) == false)
      {
        return (null);
      }
      else
      {
        return (GetItems()[GetCursorRow()]);
      }
    }
    /// <summary>
    /// カレントを設定します。
    /// </summary>
    public void SetSelectedItem(object item)
    {
      if (item != null)
      {
        // IndexOf gives -1 for an object not in the list, so an unknown item leaves no current
        // row.
        SetCursor(GetCursorColumn(), GetItems().IndexOf(item));
      }
      else
      {
        //set cur to invalid item.
        SetCursor(GetCursorColumn(), -1);
      }
    }
    /// <summary>
    /// 指定の行のオブジェクトの指定のプロパティの値を取得します。
    /// </summary>
    public object GetCellValue(int row, string propertyName)
    {
      // The row is not range-checked here; GetCellContent and FindAndSelect pass only valid rows.
      return (GetPropertyValue(items[row], propertyName));
    }
    /// <summary>
    /// 指定のオブジェクトの指定のプロパティの値を取得します。
    /// </summary>
    public object GetPropertyValue(object item, string propertyName)
    {
      // An empty property name returns the item itself, so such a column shows the item's
      // ToString.
      if (string.IsNullOrEmpty(propertyName) == false)
      {
        if (propertyGetter != null)
        {
          return (propertyGetter.Get(item, propertyName));
        }
        else
        {
          return (ReflectionUtil.GetPropertyValue(item, propertyName));
        }
      }
      else
      {
        return (item);
      }
    }
    #endregion

    #region 内部イベントハンドラ
    /// <summary>
    /// Returns the text, alignment, background and a fourth brush that this method always leaves
    /// null. For example, with the cursor at column 2 row 5, cell (2,5) gets the current-cell brush
    /// and (0,5) the current-row brush. A cell in another row gets emptyValueBrush only when its
    /// value is null.
    /// </summary>
    private System.Tuple<string, System.Windows.TextAlignment, System.Windows.Media.Brush, System.Windows.Media.Brush> GetCellContent(
  int columnIndex, int row)
    {
      if (row.IsBetween((0), (GetItemCount() - 1)) && columnIndex.IsBetween((0), (GetColumns().Count - 1)))
      {
        ObjectGridColumn column = (GetColumns()[columnIndex] as ObjectGridColumn);
        string text = string.Empty;
        object value = GetCellValue(row, column.PropertyName);
        if (value != null)
        {
          text = value.ToString();
        }
        System.Windows.Media.Brush background = null;
        if (columnIndex == GetCursorColumn() && row == GetCursorRow())
        {
          background = this.IsKeyboardFocusWithin ? focusedCurrentCellBrush : unfocusedCurrentCellBrush;
        }
        else if (row == GetCursorRow())
        {
          background = this.IsKeyboardFocusWithin ? focusedCurrentRowBrush : unfocusedCurrentRowBrush;
        }
        else
        {
          //値が入ってない場合：背景を変更
          if (value == null)
            background = emptyValueBrush;
        }

        return (
          new System.Tuple<string, System.Windows.TextAlignment, System.Windows.Media.Brush, System.Windows.Media.Brush>(
            text, column.Alignment, background, null));
      }
      // A cell outside the rows or columns is drawn blank, left-aligned and with no background.
      return (
        new System.Tuple<string, System.Windows.TextAlignment, System.Windows.Media.Brush, System.Windows.Media.Brush>(
          string.Empty, System.Windows.TextAlignment.Left, null, null));
    }
    private void OnColumnHeaderClicked(int columnIndex)
    {
      if (IsSortingEnabled())
      {
        if (columnIndex.IsBetween((0), (GetColumns().Count - 1)))
        {
          ObjectGridColumn column = (GetColumns()[columnIndex] as ObjectGridColumn);

          // Clearing the previously sorted column keeps at most one column with a direction, which
          // GetSortingColumn's SingleOrDefault relies on.
          ObjectGridColumn current = GetSortingColumn();
          if (current != null && current != column)
          {
            current.SortDirection = null;
          }

          // The first click on a column sorts ascending, and each later click flips the direction.
          // For example, A then A gives descending on A, and clicking B then clears A and sorts B
          // ascending.
          if (column.SortDirection == null)
          {
            column.SortDirection = System.ComponentModel.ListSortDirection.Ascending;
          }
          else
          {
            column.SortDirection = (column.SortDirection == System.ComponentModel.ListSortDirection.Ascending ?
              System.ComponentModel.ListSortDirection.Descending : System.ComponentModel.ListSortDirection.Ascending);
          }

          // カラムヘッダーを書き換える
          ClearContentTypes();
          // The header arrow follows the new direction after all headers are cleared.
          if (column.SortDirection == System.ComponentModel.ListSortDirection.Ascending)
          {
            column.AdditionalContentType = ArrowKind.Up;
          }
          else if (column.SortDirection == System.ComponentModel.ListSortDirection.Descending)
          {
            column.AdditionalContentType = ArrowKind.Down;
          }
          SortByColumn(column);
        }
      }
    }
    /// <summary>
    /// In check mode a row is checked when its object is in selectedItems; otherwise the selection
    /// filter decides.
    /// </summary>
    private bool IsRowChecked(int row)
    {
      if (row.IsBetween((0), (GetItemCount() - 1)))
      {
        // チェック機能が有効な場合
        if (IsCheckMode())
        {
          return (GetSelectedItems().Contains(items[row]));
        } // チェック機能が無効な場合
        else
        {
          return (GetSelectionFilter().Invoke(items[row]));
        }
      }
      return (false);
    }
    /// <summary>
    /// Does the same as Space in OnPreviewKeyDown, but for the clicked row instead of the cursor
    /// row.
    /// </summary>
    private void ToggleRowCheck(int row)
    {
      if (row.IsBetween((0), (GetItemCount() - 1)))
      {
        object data = items[row];
        // チェック機能が有効な場合
        if (IsCheckMode())
        {
          // カレントのチェックを切り替える
          if (GetSelectedItems().Contains(data))
          {
            GetSelectedItems().Remove(data);
          }
          else
          {
            GetSelectedItems().Add(data);
          }
        }
        GetSelectionCallback()?.Invoke(data);
        // 強制的に再描画
        ResetPanel();
      }
    }
    #endregion

    #region M2基本メソッド
    /// <summary>
    /// ソート機能の有効無効状態を取得（getterのみ）
    /// </summary>
    public bool IsSortingEnabled()
    {
      return sortingEnabled;
    }
    /// <summary>
    /// ソート機能の有効無効状態を設定（setterのみ）
    /// </summary>
    public void SetSortingEnabled(bool value)
    {
      sortingEnabled = value;
    }
    /// <summary>
    /// データグリッドをソートします。
    /// </summary>
    public void SortByActiveColumn()
    {
      // With no sorted column this passes null and nothing happens. Otherwise it re-sorts the
      // list, for example after the items changed.
      SortByColumn(GetSortingColumn());
    }
    /// <summary>
    /// データグリッドをソートします。
    /// </summary>
    private void SortByColumn(ObjectGridColumn column)
    {
      // データが無い場合
      if (GetItems() == null)
      {
        // 処理を戻す
        return;
      }

      // ソートの対象が有る場合
      if (column != null)
      {
        // ソートの状態が指定されている場合
        if (column.SortDirection != null)
        {
          // 現在のカレント位置を記憶しておく
          object key = GetSelectedItem();

          // 並び替えを行う
          System.Collections.ArrayList.Adapter(GetItems()).Sort(
            new FastObjectComparer(
              (!string.IsNullOrEmpty(column.SortPropertyName) ? column.SortPropertyName : column.PropertyName), propertyGetter,
              (column.SortDirection == System.ComponentModel.ListSortDirection.Descending)));

          // The sort above keys on SortPropertyName when set, else PropertyName, and reverses for
          // Descending. The remembered object is then found again so the cursor follows it. If it
          // moved from row 0 to row 7, the cursor moves to row 7.
          if (key != null)
          {
            // カレント位置を調整します。
            SetCursorRow(GetItems().IndexOf(key));
            // Re-setting the cursor at the updated row redraws with the new order.
            SetCursor(GetCursorColumn(), GetCursorRow());
          }
          else
          {
            // 再描画
            ResetPanel();
          }
        }
      }
    }
    #endregion

    #region M3取得先取得用基本メソッド
    /// <summary>
    /// ソート中のカラムを取得します。
    /// </summary>
    public ObjectGridColumn GetSortingColumn()
    {
      // Gives null when no column is sorted. Cast throws if any column is not an ObjectGridColumn,
      // and SingleOrDefault throws if more than one column has a direction.
      return (System.Linq.Enumerable.Cast<ObjectGridColumn>(GetColumns()).SingleOrDefault(e => e.SortDirection != null));
    }
    #endregion

    #region A4文字列先頭一致検索用設定メソッド
    public string GetTypeAheadProperty()
    {
      return typeAheadProperty;
    }
    public void SetTypeAheadProperty(string propertyName)
    {
      typeAheadProperty = propertyName;
    }
    #endregion

    #region S5キー入力検索メソッド
    /// <summary>
    /// 文字列入力時のイベントハンドラ
    /// </summary>
    private void HandleTextInput(object sender, System.Windows.Input.TextCompositionEventArgs args)
    {
      // Each text composition is searched as its own prefix.
      SearchByPrefix(args.Text);
      args.Handled = true;
    }
    // メソッド: 文字列先頭一致検索のために文字入力されたらカレントを移動する
    private void SearchByPrefix(string prefix)
    {
      // With no type-ahead property, typed text is still marked handled but moves nothing.
      if (string.IsNullOrEmpty(this.GetTypeAheadProperty()))
      {
        return;
      }
      //検索開始位置の補正（カレントの次から検索）
      int startPos = this.GetCursorRow() == -1 ? 0 : this.GetCursorRow() + 1;
      //検索対象の列番号を取得
      int colNo = 0;
      // The matching column only chooses where the cursor lands; the search itself reads the
      // type-ahead property. Without a matching column the cursor goes to column 0, and two
      // matching columns make SingleOrDefault throw.
      ObjectGridColumn col = System.Linq.Enumerable.Cast<ObjectGridColumn>(this.GetColumns()).SingleOrDefault(this.IsTypeAheadColumn);
      if (col != null)
      {
        colNo = this.GetColumns().IndexOf(col);
      }
      //検索開始位置から最終行まで検索
      if (!this.FindAndSelect(prefix, startPos, GetItemCount() - 1, colNo) && this.GetCursorRow() > -1)
      {
        //見つからなかったので、先頭から検索開始位置のひとつ前まで検索
        this.FindAndSelect(prefix, 0, this.GetCursorRow() - 1, colNo);
      }
    }
    /// <summary>
    /// Scans rows startRow to endRow inclusive. SearchByPrefix calls it twice to wrap around. With
    /// 10 rows and the cursor on row 6, it searches rows 7 to 9, then 0 to 5, so the current row is
    /// never tested. With the cursor at -1 it searches only rows 0 to 9.
    /// </summary>
    private bool FindAndSelect(
      string prefix, int startRow, int endRow, int column)
    {
      for (int row = startRow; row <= endRow; row++)
      {
        object value = GetCellValue(row, GetTypeAheadProperty());
        // Compares the value's ToString through StringStartsWithCaseInsensitive. Null values never
        // match.
        if (value != null && value.ToString().StringStartsWithCaseInsensitive(prefix))
        {
          // The first match in scan order becomes current, and the scan stops.
          SetCursor(column, row);
          return true;
        }
      }
      return false;
    }
    #endregion

    #region Action/Funcアクセサ
    public System.Func<object, bool> GetSelectionFilter()
    {
      return selectionFilter;
    }

    /// <summary>
    /// A non-null filter leaves check mode: Space and toggles stop changing selectedItems, and
    /// SelectAll and ClearSelection do nothing.
    /// </summary>
    public void SetSelectionFilter(System.Func<object, bool> filter)
    {
      selectionFilter = filter;
    }
    public System.Action<object> GetSelectionCallback()
    {
      return selectionCallback;
    }

    /// <summary>
    /// Called with the row's object after each Space or indicator toggle, in both modes.
    /// </summary>
    public void SetSelectionCallback(System.Action<object> callback)
    {
      selectionCallback = callback;
    }

    #endregion

    #region チェック用
    /// <summary>
    /// チェック用Item群
    /// </summary>
    public HashSet<object> GetSelectedItems()
    {
      return selectedItems;
    }

    /// <summary>
    /// The given set is used as is, so later toggles change the caller's set.
    /// </summary>
    public void SetSelectedItems(HashSet<object> checkedItems)
    {
      selectedItems = checkedItems;
    }
    /// <summary>
    /// チェック中の項目があればtrueを返す
    /// </summary>
    public bool HasSelection()
    {
      return this.GetSelectedItems() != null && this.GetSelectedItems().Any();
    }

    /// <summary>
    /// 全て選択
    /// </summary>
    public void SelectAll()
    {
      // In filter mode this does nothing.
      if (this.IsCheckMode())
      {
        this.GetSelectedItems().Clear();
        // Objects that are equal collapse to one entry in the set.
        foreach (object item in this.GetItems())
        {
          this.GetSelectedItems().Add(item);
        }

        // カレント位置が範囲外だったらとりあえず0に設定
        if (this.GetCursorRow() == -1 && this.GetSelectedItems().Any())
        {
          this.SetCursor(this.GetCursorColumn(), 0);
        }
        else
        {
          // 強制的に再描画
          this.ResetPanel();
        }
      }
    }
    /// <summary>
    /// 全て解除
    /// </summary>
    public void ClearSelection()
    {
      // In filter mode this does nothing.
      if (this.IsCheckMode())
      {
        this.GetSelectedItems().Clear();
        this.ResetPanel();
      }
    }
    /// <summary>
    /// チェック機能が有効かどうか
    /// </summary>
    private bool IsCheckMode()
    {
      // Check mode is simply the absence of a selection filter.
      return this.GetSelectionFilter() == null;
    }
    #endregion

    #region Private系
    /// <summary>
    /// ResourceDictionaryの内容をフィールドに割り当てる。
    /// </summary>
    private void LoadBrushes()
    {
      // Each brush is frozen, which makes it read-only and lets it be shared without change
      // tracking.
      emptyValueBrush = (Brush)this.FindResource(ResourceStrings.GetString(1641163850));
      emptyValueBrush.Freeze();
      focusedCurrentCellBrush = (Brush)this.FindResource(ResourceStrings.GetString(1641163686));
      focusedCurrentCellBrush.Freeze();
      focusedCurrentRowBrush = (Brush)this.FindResource(ResourceStrings.GetString(1641163654));
      focusedCurrentRowBrush.Freeze();
      unfocusedCurrentCellBrush = (Brush)this.FindResource(ResourceStrings.GetString(1641163744));
      unfocusedCurrentCellBrush.Freeze();
      unfocusedCurrentRowBrush = (Brush)this.FindResource(ResourceStrings.GetString(1641163714));
      unfocusedCurrentRowBrush.Freeze();
    }
    /// <summary>
    /// A column matches only when its PropertyName equals the type-ahead property exactly.
    /// </summary>
    private bool IsTypeAheadColumn(ObjectGridColumn column)
    {
      return column.PropertyName == this.GetTypeAheadProperty();
    }

    #endregion
  }
}
