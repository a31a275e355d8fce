/*
 * A ScrollViewer that scrolls its content when the user presses the left button on the content and
 * drags, and that can also scroll by itself while a pointer sits near an edge. Drag scrolling
 * follows the mouse events. OnMouseLeftButtonDown records a start point. OnMouseMove waits until
 * the pointer passes a threshold, asks CanStartDrag, then calls BeginDrag, and calls ScrollByDrag
 * on each later move. OnMouseLeftButtonUp calls EndDrag. Edge scrolling is separate:
 * CreateAutoScrollTimer must run before EnableAutoScroll, and the caller passes pointer positions
 * to UpdateScrollDirection so each timer tick steps the offset. OnInitialized fetches the
 * template's two scroll bars and background grid, and the scroll-bar accessors and mouse-down
 * events depend on that.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts.Util;

namespace App.Controls
{
	/// <summary>
	/// 拡張版ScrollViewer
	/// ・ドラッグスクロール対応(縦横両対応可)
	/// ・自動スクロール機能
	/// </summary>
	internal sealed class DragScrollViewer : ScrollViewer
	{
    #region 1]フィールド
    /// <summary>
    /// Taken from the template in OnInitialized; its Scroll event drives the vertical offset. Null
    /// until then, and in design mode, so the GetPrimary and SetPrimary accessors throw a
    /// NullReferenceException if called earlier.
    /// </summary>
    private System.Windows.Controls.Primitives.ScrollBar primaryScrollBar;
    /// <summary>
    /// Taken from the template in OnInitialized; its Scroll event drives the horizontal offset. The
    /// same null rule as the primary bar applies.
    /// </summary>
    private System.Windows.Controls.Primitives.ScrollBar secondaryScrollBar;
    /// <summary>
    /// テンプレートの背景を変更するために使用
    /// </summary>
    private System.Windows.Controls.Grid backgroundGrid;
    /// <summary>
    /// 背景
    /// </summary>
    private System.Windows.Media.Brush backgroundBrush;

    /// <summary>
    /// Where the left button went down, relative to this viewer. It is set to null once the pointer
    /// passes the drag threshold, so the start test runs at most once per press.
    /// </summary>
    private System.Nullable<System.Windows.Point> dragStartPoint;
    /// <summary>
    /// Milliseconds between auto-scroll ticks. Only CreateAutoScrollTimer reads it.
    /// </summary>
    private int autoScrollInterval = 50;
    /// <summary>
    /// Width of the band inside each edge of the viewport that triggers auto scroll.
    /// UpdateScrollDirection reads it on every call.
    /// </summary>
    private int edgeZoneSize = 50;
    /// <summary>
    /// Offset added on each tick. With step 10 and interval 50 this gives 10 × 20 = 200 per second.
    /// </summary>
    private int autoScrollStep = 10;
    /// <summary>
    /// 自動スクロールに使用
    /// </summary>
    private System.Windows.Threading.DispatcherTimer autoScrollTimer;
    /// <summary>
    /// -1 scrolls toward the top or left, 1 toward the bottom or right, and 0 stops.
    /// EnableAutoScroll and DisableAutoScroll both reset it to 0.
    /// </summary>
    private int autoScrollDirection;
    /// <summary>
    /// scroll開始位置
    /// </summary>
    private System.Windows.Point lastDragPoint;

    /// <summary>
    /// The drag target's cursor as it was before BeginDrag replaced it with ScrollAll. EndDrag puts
    /// it back.
    /// </summary>
    private System.Windows.Input.Cursor savedCursor;
    /// <summary>
    /// False by default, so drag scrolling stays off until SetDragEnabled(true) is called.
    /// </summary>
    private bool dragEnabled;
    /// <summary>
    /// True from BeginDrag until EndDrag. While it is true, OnMouseMove scrolls instead of testing
    /// for a drag start.
    /// </summary>
    private bool dragging;
    /// <summary>
    /// Becomes true when a drag changes the offset by a nonzero delta. Each left-button press
    /// resets it, so HasMoved tells whether the current or last press scrolled.
    /// </summary>
    private bool moved;
    /// <summary>
    /// Picks the axis used by auto scroll only; drag scrolling always uses both axes.
    /// </summary>
    private System.Windows.Controls.Orientation scrollOrientation = System.Windows.Controls.Orientation.Vertical;
    /// <summary>
    /// Delegate chains built by the Add and Remove methods and invoked on each scroll bar's
    /// PreviewMouseDown.
    /// </summary>
    private System.Windows.Input.MouseButtonEventHandler primaryScrollBarMouseDownHandlers;
    private System.Windows.Input.MouseButtonEventHandler secondaryScrollBarMouseDownHandlers;
    #endregion

    #region 2]生成&初期化
    /// <summary>
    /// デフォルトコンストラクタ
    /// </summary>
    public DragScrollViewer()
    {
    }
    /// <summary>
    /// コントロールの初期化
    /// </summary>
    protected override void OnInitialized(System.EventArgs e)
    {
      // In the designer this returns before the template is applied and before base.OnInitialized,
      // so every template field stays null.
      if (WpfUtil.IsDesignMode()) return;
      //テンプレートの描画
      this.Template =
        (System.Windows.Controls.ControlTemplate)this.FindResource(ResourceStrings.GetString(1641160903));
      // Applying the template now builds its visual tree, so the Template.FindName calls below can
      // find the named parts.
      this.ApplyTemplate();
      //スクロールバー取得
      primaryScrollBar = (System.Windows.Controls.Primitives.ScrollBar)this.Template.FindName(ResourceStrings.GetString(1641160927), this);
      // If the template has no part of this name, FindName gives null, and the event subscription
      // below throws.
      secondaryScrollBar =
        (System.Windows.Controls.Primitives.ScrollBar)this.Template.FindName(ResourceStrings.GetString(1641160764), this);
      //イベント設定
      primaryScrollBar.PreviewMouseDown += this.OnPrimaryScrollBarMouseDown;
      secondaryScrollBar.PreviewMouseDown += this.OnSecondaryScrollBarMouseDown;
      // The bars' Scroll events are routed to the offset methods here. Primary maps to vertical
      // and secondary to horizontal.
      primaryScrollBar.Scroll += (sender, args) => ScrollToVerticalOffset(args.NewValue);
      secondaryScrollBar.Scroll += (sender, args) => ScrollToHorizontalOffset(args.NewValue);
      //背景設定のために取得
      backgroundGrid =
        (System.Windows.Controls.Grid)this.Template.FindName(ResourceStrings.GetString(1641160723), this);
      //背景
      if (backgroundBrush != null)
      {
        // Applies a brush set through SetBackgroundBrush before initialization. Later changes go
        // straight to the grid.
        backgroundGrid.Background = backgroundBrush;
      }

      base.OnInitialized(e);
    }


    #endregion

    #region S3ドラッグ操作
    /// <summary>
    /// Runs on every left press, even when a drag is disabled. It clears moved so HasMoved
    /// describes only this press.
    /// </summary>
    protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
    {
      this.dragStartPoint = e.GetPosition(this);
      SetHasMoved((false));
      base.OnMouseLeftButtonDown(e);
    }
    protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
    {
      // マウスドラッグを行なう
      if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
      {
        // The position is relative to this viewer. BeginDrag and ScrollByDrag compare positions in
        // the same space.
        System.Windows.Point pos = e.GetPosition(this);
        // While dragging, each move with the button held scrolls by the distance moved since the
        // last point.
        if (IsDragging())
          ScrollByDrag(pos);
        else if (dragStartPoint != null && WpfHelpers.IsBeyondDragThreshold(pos, dragStartPoint.Value, 10, 10))
        {
          // The start point is cleared before CanStartDrag runs, so a refused press never retries.
          // The check uses WpfHelpers.IsBeyondDragThreshold with 10 and 10 as its limits. A new
          // press is needed to try again.
          dragStartPoint = null;
          if (CanStartDrag(pos)) //drag開始した？
          {
            BeginDrag(pos);
          }
        }
      }

      // The base handler still runs after a drag step, so the move is not swallowed.
      base.OnMouseMove(e);
    }
    /// <summary>
    /// A release without an active drag only passes through to the base handler.
    /// </summary>
    protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
    {
      // スクロールを終了する
      if (IsDragging())
        EndDrag();

      base.OnMouseLeftButtonUp(e);
    }
    #endregion

    #region プロパティ
    /// <summary>
    /// 背景を取得（getterのみ）
    /// </summary>
    /// <returns></returns>
    public System.Windows.Media.Brush GetBackgroundBrush()
    {
      return backgroundBrush;
    }
    /// <summary>
    /// 背景を設定（setterのみ）
    /// </summary>
    public void SetBackgroundBrush(System.Windows.Media.Brush value)
    {
      backgroundBrush = value;
      // Before OnInitialized the grid is null, so the brush is only stored here. OnInitialized
      // applies it.
      if (backgroundGrid != null)
      {
        backgroundGrid.Background = backgroundBrush;
      }
    }
    /// <summary>
    /// 主スクロールバーの一行移動量を取得
    /// </summary>
    public double GetPrimarySmallChange()
    {
      return primaryScrollBar.SmallChange;
    }
    /// <summary>
    /// 主スクロールバーの一行移動量を設定
    /// </summary>
    public void SetPrimarySmallChange(double value)
    {
      primaryScrollBar.SmallChange = value;
    }
    /// <summary>
    /// 主スクロールバーの一ページあたりのスクロール量を取得
    /// </summary>
    public double GetPrimaryLargeChange()
    {
      return primaryScrollBar.LargeChange;
    }
    /// <summary>
    /// 主スクロールバーの一ページあたりのスクロール量を設定
    /// </summary>
    public void SetPrimaryLargeChange(double value)
    {
      primaryScrollBar.LargeChange = value;
    }
    /// <summary>
    /// 副スクロールバーの一行移動量を取得
    /// </summary>
    public double GetSecondarySmallChange()
    {
      return secondaryScrollBar.SmallChange;
    }
    /// <summary>
    /// 副スクロールバーの一行移動量を設定
    /// </summary>
    public void SetSecondarySmallChange(double value)
    {
      secondaryScrollBar.SmallChange = value;
    }
    /// <summary>
    /// 副スクロールバーの一ページあたりのスクロール量を取得
    /// </summary>
    public double GetSecondaryLargeChange()
    {
      return secondaryScrollBar.LargeChange;
    }
    /// <summary>
    /// 副スクロールバーの一ページあたりのスクロール量を設定
    /// </summary>
    public void SetSecondaryLargeChange(double value)
    {
      secondaryScrollBar.LargeChange = value;
    }
    /// <summary>
    /// ドラッグスクロールを行う要素を返す
    /// </summary>
    private System.Windows.FrameworkElement GetDragTarget()
    {
      // Content that is not a FrameworkElement gives null, and CanStartDrag then refuses every
      // drag.
      return this.Content as System.Windows.FrameworkElement;
    }

    /// <summary>
    /// 自動スクロールの間隔[ミリ秒]を取得します。
    /// </summary>
    public int GetAutoScrollInterval()
    {
      return autoScrollInterval;
    }
    /// <summary>
    /// 自動スクロールの間隔[ミリ秒]を設定します。
    /// </summary>
    public void SetAutoScrollInterval(int value)
    {
      autoScrollInterval = value;
    }
    /// <summary>
    /// 自動スクロールを開始する端からのオフセットを取得します。
    /// </summary>
    public int GetEdgeZoneSize()
    {
      return edgeZoneSize;
    }
    /// <summary>
    /// 自動スクロールを開始する端からのオフセットを設定します。
    /// </summary>
    public void SetEdgeZoneSize(int value)
    {
      // Takes effect on the next UpdateScrollDirection call.
      edgeZoneSize = value;
    }
    /// <summary>
    /// 自動スクロール時のスクロール量を取得します。
    /// </summary>
    public int GetAutoScrollStep()
    {
      return autoScrollStep;
    }
    /// <summary>
    /// 自動スクロール時のスクロール量を設定します。
    /// </summary>
    public void SetAutoScrollStep(int value)
    {
      // Takes effect on the next timer tick.
      autoScrollStep = value;
    }

    /// <summary>
    /// 自動スクロールさせる方向を取得または設定します。（デフォ縦）
    /// </summary>
    public System.Windows.Controls.Orientation ScrollOrientation
    {
      // UpdateScrollDirection and OnAutoScrollTick both read this to choose the axis, so changing
      // it between the two calls changes which offset moves.
      get
      {
        return scrollOrientation;
      }
      set
      {
        scrollOrientation = value;
      }
    }
    #endregion

    #region M1基本メソッド
    /// <summary>
    /// 自動スクロールのタイマーを初期化します。
    /// </summary>
    public void CreateAutoScrollTimer()
    {
      // The interval is read only here, so a later SetAutoScrollInterval has no effect until the
      // timer is created again; the old timer is stopped first.
      this.DisableAutoScroll();
      // An interval of 50 becomes a TimeSpan of 50 ms. A new DispatcherTimer starts disabled, so
      // nothing ticks until EnableAutoScroll runs.
      this.autoScrollTimer = new System.Windows.Threading.DispatcherTimer() { Interval = new System.TimeSpan(days: 0, hours: 0, minutes: 0, seconds: 0, milliseconds: this.GetAutoScrollInterval()) };
      this.autoScrollTimer.Tick += this.OnAutoScrollTick;
    }
    /// <summary>
    /// 自動スクロールを開始します。
    /// </summary>
    public void EnableAutoScroll()
    {
      // Does nothing if CreateAutoScrollTimer has not run. The direction is reset, so the timer
      // does not step until UpdateScrollDirection sees the pointer in an edge band.
      if (this.autoScrollTimer != null)
      {
        this.autoScrollDirection = 0;
        this.autoScrollTimer.IsEnabled = true;
      }
    }
    /// <summary>
    /// 自動スクロールを停止します。
    /// </summary>
    public void DisableAutoScroll()
    {
      // Stops ticking and clears the direction. The timer is kept, so EnableAutoScroll can restart
      // it.
      if (this.autoScrollTimer != null)
      {
        this.autoScrollDirection = 0;
        this.autoScrollTimer.IsEnabled = false;
      }
    }

    /// <summary>
    /// 自動スクロールの方向を判定（DragEventArgs）
    /// </summary>
    public void UpdateScrollDirectionFromDrag(System.Windows.DragEventArgs e)
    {
      // Converts the drag-and-drop position to this viewer's coordinates before the edge test.
      this.UpdateScrollDirection(e.GetPosition(this));
    }
    /// <summary>
    /// 自動スクロールの方向を判定（Point）
    /// </summary>
    public void UpdateScrollDirection(System.Windows.Point position)
    {
      // Only the axis chosen by ScrollOrientation is tested. The other axis never sets a
      // direction.
      if (this.ScrollOrientation == System.Windows.Controls.Orientation.Vertical)
      {
        // Each else binds to the inner if. When this bar is not visible, nothing is assigned and
        // the previous direction stays. For example, with edge size 50 and ViewportHeight 400, Y
        // 20 gives -1, Y 380 gives 1, and Y 200 gives 0.
        if (this.ComputedVerticalScrollBarVisibility == System.Windows.Visibility.Visible)
          if (position.Y.IsBetween(0, this.GetEdgeZoneSize()))
            this.autoScrollDirection = -1;
          else if (position.Y.IsBetween(this.ViewportHeight - this.GetEdgeZoneSize(), this.ViewportHeight))
            this.autoScrollDirection = 1;
          else
            this.autoScrollDirection = 0;
      }
      else
      {
        // The same three-way test as the vertical case, along X against ViewportWidth. Again
        // nothing is assigned while the horizontal bar is hidden.
        if (this.ComputedHorizontalScrollBarVisibility == System.Windows.Visibility.Visible)
          if (position.X.IsBetween(0, this.GetEdgeZoneSize()))
            this.autoScrollDirection = -1;
          else if (position.X.IsBetween(this.ViewportWidth - this.GetEdgeZoneSize(), this.ViewportWidth))
            this.autoScrollDirection = 1;
          else
            this.autoScrollDirection = 0;
      }
    }
    /// <summary>
    /// 自動スクロールを行います。
    /// </summary>
    private void OnAutoScrollTick(object sender, System.EventArgs args)
    {
      // A tick with no direction does nothing, so the timer can keep running while the pointer is
      // away from the edges.
      if (this.autoScrollDirection == 0)
        return;

      // For example, VerticalOffset 120 with step 10 and direction -1 requests offset 110.
      if (this.ScrollOrientation == System.Windows.Controls.Orientation.Vertical)
        this.ScrollToVerticalOffset(this.VerticalOffset + this.GetAutoScrollStep() * this.autoScrollDirection);
      else
        this.ScrollToHorizontalOffset(this.HorizontalOffset + this.GetAutoScrollStep() * this.autoScrollDirection);
    }
    #endregion

    #region M2ドラッグスクロール系状態
    /// <summary>
    /// ドラッグスクロール可否状態
    /// </summary>
    public bool IsDragEnabled()
    {
      return dragEnabled;
    }
    public void SetDragEnabled(bool value)
    {
      dragEnabled = value;
    }

    /// <summary>
    /// ドラッグスクロール中状態
    /// </summary>
    public bool IsDragging()
    {
      return dragging;
    }
    /// <summary>
    /// Only BeginDrag and EndDrag change this. Outside callers can read it through IsDragging but
    /// not set it.
    /// </summary>
    private void SetDragging(bool value)
    {
      dragging = value;
    }

    /// <summary>
    /// ドラッグ操作でスクロール中
    /// </summary>
    public bool HasMoved()
    {
      return this.moved;
    }
    /// <summary>
    /// Reset on each left press and set by ScrollByDrag. Outside callers can only read it.
    /// </summary>
    private void SetHasMoved(bool value)
    {
      this.moved = value;
    }
    #endregion

    #region M2ドラッグスクロール系
    /// <summary>
    /// ドラッグスクロールを開始するか判定
    /// </summary>
    private bool CanStartDrag(System.Windows.Point position)
    {
      // A drag needs three things: it is enabled, the content is a FrameworkElement, and the
      // content is wider or taller than the viewport. Content that fits in both directions never
      // drags.
      if (IsDragEnabled() && this.GetDragTarget() != null)
      {
        // マウス押下位置にあるコントロールがドラッグ対象のコントロールか判断する
        if (this.ExtentWidth > this.ViewportWidth || this.ExtentHeight > this.ViewportHeight)
        {
          // The drag starts only when WpfUtil.ObjectFromPoint gives the content element itself. A
          // press that resolves to any other element does not start a drag.
          return (WpfUtil.ObjectFromPoint(this, position) == this.GetDragTarget());
        }
      }
      return (false);
    }
    /// <summary>
    /// ドラッグ操作を開始します。
    /// </summary>
    private void BeginDrag(System.Windows.Point position)
    {
      // Guards against a second BeginDrag overwriting savedCursor with ScrollAll.
      if (!this.IsDragging())
      {
        // The cursor is saved before it is replaced, so EndDrag can restore it.
        this.savedCursor = this.GetDragTarget().Cursor;
        this.lastDragPoint = position;
        // Capturing the mouse on the content keeps move and release events arriving while the
        // pointer is outside the viewer.
        this.GetDragTarget().CaptureMouse();
        this.GetDragTarget().Cursor = System.Windows.Input.Cursors.ScrollAll;
        this.SetHasMoved((false));
        this.SetDragging((true));
      }
    }
    /// <summary>
    /// スクロールを行います。
    /// </summary>
    private void ScrollByDrag(System.Windows.Point position)
    {
      // Delta since the previous point. For example, from (100,200) to (90,230), scrollX is -10
      // and scrollY is 30. The horizontal offset rises by 10 and the vertical falls by 30, so the
      // content follows the pointer.
      double scrollX = position.X - this.lastDragPoint.X;
      double scrollY = position.Y - this.lastDragPoint.Y;
      if (scrollX != 0)
      {
        // 左右方向スクロール
        ScrollToHorizontalOffset(HorizontalOffset - scrollX);
      }
      if (scrollY != 0)
      {
        // 上下方向スクロール
        ScrollToVerticalOffset(VerticalOffset - scrollY);
      }
      // ドラッグ位置を退避します。
      this.lastDragPoint = position;

      // スクロールしたかどうかを判定
      if (!this.HasMoved())
      {
        // Once true, it stays true for the rest of this press; a later zero delta does not clear
        // it.
        this.SetHasMoved((scrollX != 0) || (scrollY != 0));
      }

    }
    /// <summary>
    /// ドラッグ操作を終了します。
    /// </summary>
    private void EndDrag()
    {
      // Releases the capture and restores the cursor on whatever GetDragTarget gives now, which is
      // the element from BeginDrag as long as Content has not changed.
      this.GetDragTarget().ReleaseMouseCapture();
      this.GetDragTarget().Cursor = this.savedCursor;
      this.SetDragging((false));
    }
    #endregion

    #region E1クリックイベント管理 
    #region 1主スクロールバー
    /// <summary>
    /// 主スクロールバークリック時
    /// </summary>
    public void AddPrimaryScrollBarMouseDownHandler(System.Windows.Input.MouseButtonEventHandler handler)
    {
      // Delegate.Combine with a null chain gives just the handler. Adding the same handler twice
      // makes it run twice.
      this.primaryScrollBarMouseDownHandlers = (System.Windows.Input.MouseButtonEventHandler)System.Delegate.Combine(this.primaryScrollBarMouseDownHandlers, handler);
    }
    /// <summary>
    /// 主スクロールバークリック時
    /// </summary>
    public void RemovePrimaryScrollBarMouseDownHandler(System.Windows.Input.MouseButtonEventHandler handler)
    {
      // Delegate.Remove takes out the last matching occurrence. Removing the only one leaves null,
      // which RaisePrimaryScrollBarMouseDown checks.
      this.primaryScrollBarMouseDownHandlers = (System.Windows.Input.MouseButtonEventHandler)System.Delegate.Remove(this.primaryScrollBarMouseDownHandlers, handler);
    }

    //主スクロールバーのイベント発生
    protected void RaisePrimaryScrollBarMouseDown(System.Windows.Input.MouseButtonEventArgs e) { if (this.primaryScrollBarMouseDownHandlers != null) this.primaryScrollBarMouseDownHandlers(this, e); }
    /// <summary>
    /// Raised on PreviewMouseDown of the primary scroll bar from the template.
    /// </summary>
    private void OnPrimaryScrollBarMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs args)
    {
      // Handlers get this viewer as sender, not the scroll bar. Because this is PreviewMouseDown,
      // they run before the bar handles the press.
      this.RaisePrimaryScrollBarMouseDown(args);
    }
    #endregion

    #region 2副スクロールバー
    /// <summary>
    /// 副スクロールバークリック時
    /// </summary>
    public void AddSecondaryScrollBarMouseDownHandler(System.Windows.Input.MouseButtonEventHandler handler)
    {
      // Same rules as the primary chain: null start, duplicates run twice.
      this.secondaryScrollBarMouseDownHandlers = (System.Windows.Input.MouseButtonEventHandler)System.Delegate.Combine(this.secondaryScrollBarMouseDownHandlers, handler);
    }
    /// <summary>
    /// 副スクロールバークリック時
    /// </summary>
    public void RemoveSecondaryScrollBarMouseDownHandler(System.Windows.Input.MouseButtonEventHandler handler)
    {
      // Removes the last matching occurrence; an empty chain becomes null.
      this.secondaryScrollBarMouseDownHandlers = (System.Windows.Input.MouseButtonEventHandler)System.Delegate.Remove(this.secondaryScrollBarMouseDownHandlers, handler);
    }

    //副スクロールバーのイベント発生
    protected void RaiseSecondaryScrollBarMouseDown(System.Windows.Input.MouseButtonEventArgs e) { if (this.secondaryScrollBarMouseDownHandlers != null) this.secondaryScrollBarMouseDownHandlers(this, e); }
    /// <summary>
    /// Runs on the secondary bar's PreviewMouseDown and forwards to the handlers with this viewer
    /// as sender.
    /// </summary>
    private void OnSecondaryScrollBarMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs args)
    {
      this.RaiseSecondaryScrollBarMouseDown(args);
    }
    #endregion

    #endregion
  }
}
