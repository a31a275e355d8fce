/*
 * A plain dialog window that sizes to its content, cannot be resized, stays off the taskbar and
 * opens centred on screen. The parent window, icon and error handler live in static fields shared
 * by every dialog and set once through the static setters. Each dialog reads them when it
 * initializes, loads and closes. When notification is on and the parent implements IUpdateChecker,
 * loading a dialog calls CheckForUpdates on the parent and closing it calls ApplyUpdate.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace App.Controls
{
  /// <summary>
  /// WinWindowの真っ裸バージョンです。何も装飾されていません。
  /// </summary>
  internal class OwnedDialogWindow : System.Windows.Window
  {
    #region 1]フィールド
    /// <summary>
    /// 親ウィンドウ
    /// </summary>
    private static System.Windows.Window parentWindow;
    /// <summary>
    /// ウインドウのアイコン
    /// </summary>
    private static System.Windows.Media.ImageSource windowIcon;
    /// <summary>
    /// 未ハンドル例外発生時に使用するメソッド
    /// </summary>
    private static System.Action<System.Exception, string> errorHandler;

    /// <summary>
    /// Per instance and true by default. A dialog can turn off the parent notifications by calling
    /// SetNotifyParentWindow(false).
    /// </summary>
    private bool notifyParentWindow = true;
    #endregion

    #region R2ライフサイクル
    /// <summary>
    /// デフォルトコンストラクタ
    /// </summary>
    public OwnedDialogWindow()
    {
      //背景の色
      this.Background = (System.Windows.Media.Brush)this.FindResource(ResourceStrings.GetString(1641164403));
      // 互換性は構わず、ピクセルを整数で描画
      this.SnapsToDevicePixels = true;
      // 互換性は構わず、レイアウトを整数で描画
      this.UseLayoutRounding = true;
    }

    #endregion

    #region P3プロパティ
    /// <summary>
    /// 親ウィンドウを取得
    /// </summary>
    public static System.Windows.Window GetParentWindow()
    {
      return parentWindow;
    }

    /// <summary>
    /// 親ウィンドウを設定
    /// </summary>
    public static void SetParentWindow(System.Windows.Window window)
    {
      parentWindow = window;
    }
    /// <summary>
    /// ウインドウのアイコンを取得
    /// </summary>
    /// <returns></returns>
    public static System.Windows.Media.ImageSource GetWindowIcon()
    {
      return windowIcon;
    }
    /// <summary>
    /// ウインドウのアイコンを設定
    /// </summary>
    public static void SetWindowIcon(System.Windows.Media.ImageSource icon)
    {
      windowIcon = icon;
    }
    /// <summary>
    /// 未ハンドル例外発生時の処理を取得
    /// </summary>
    public static System.Action<System.Exception, string> GetErrorHandler()
    {
      return errorHandler;
    }
    /// <summary>
    /// 未ハンドル例外発生時の処理を登録
    /// </summary>
    public static void SetErrorHandler(System.Action<System.Exception, string> handler)
    {
      errorHandler = handler;
    }
    /// <summary>
    /// 表示・クローズ時に親ウィンドウへ通知するかどうか
    /// </summary>
    public bool GetNotifyParentWindow()
    {

      return notifyParentWindow;
    }
    public void SetNotifyParentWindow(bool value)
    {
      notifyParentWindow = value;
    }
    #endregion

    #region M4基本メソッド
    /// <summary>
    /// コントロールの初期化
    /// </summary>
    protected override void OnInitialized(System.EventArgs e)
    {
      // The base runs first, and the window settings below are applied after it.
      base.OnInitialized(e);

      //ウインドウの形を整える
      ResizeMode = System.Windows.ResizeMode.NoResize;
      // The window takes its content's size, and NoResize keeps that size fixed.
      SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
      ShowInTaskbar = false;
      WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
      WindowStyle = System.Windows.WindowStyle.SingleBorderWindow;
      //アイコン登録

      this.UseLayoutRounding = true;
      // Without a registered icon the window keeps its default one.
      if (GetWindowIcon() != null)
      {
        this.Icon = GetWindowIcon();
      }

      // Display mode lays out text with metrics snapped to whole pixels.
      System.Windows.Media.TextOptions.SetTextFormattingMode(this, System.Windows.Media.TextFormattingMode.Display);


      // Any exception here is swallowed, including the one from a null parent window. The dialog
      // then simply has no owner.
      try
      {
        //親ウィンドウをオーナーに設定
        if (Owner == null && GetParentWindow().IsLoaded)
        {
          // Only a parent that is already loaded becomes the owner, and an owner set by the caller
          // is kept.
          Owner = GetParentWindow();
        }
      }
      catch (System.Exception)
      {
      }

      // Subscribed per instance, so each dialog notifies the parent once when it loads.
      this.Loaded += this.OnWindowLoaded;
    }
    /// <summary>
    /// コントロールのクローズ
    /// </summary>
    protected override void OnClosed(System.EventArgs e)
    {
      // These are the same three conditions as in OnWindowLoaded, so ApplyUpdate runs for a dialog
      // only when CheckForUpdates could also have run.
      if (GetNotifyParentWindow() && GetParentWindow() != null && GetParentWindow().IsLoaded)
      {
        {
          IUpdateChecker win = (GetParentWindow() as IUpdateChecker);
          {
            if (win != null)
            {
              win.ApplyUpdate();
            }
          }
        }
      }
      // After the dialog closes, the owner is brought back to the front if there is one.
      Owner?.Activate();

      base.OnClosed(e);
    }
    /// <summary>
    /// コントロールのロード完了
    /// </summary>
    private void OnWindowLoaded(object sender, System.Windows.RoutedEventArgs args)
    {
      if (GetNotifyParentWindow() && GetParentWindow() != null && GetParentWindow().IsLoaded)
      {
        {
          IUpdateChecker target = (GetParentWindow() as IUpdateChecker);
          {
            if (target != null)
            {
              // Paired with ApplyUpdate in OnClosed; both run only when notifyParentWindow is true and
              // the parent implements IUpdateChecker.
              target.CheckForUpdates();
            }
          }

        }
      }
    }
    #endregion

    #region M5コントロールの各プロパティの値をメソッドで設定
    /// <summary>
    /// 指定したウィンドウ内の指定したコントロールの指定プロパティを一括設定します。
    /// </summary>
    protected void ApplyTemplateExceptNamed<T>(string resourceName, string[] skipNames) where T : System.Windows.Controls.Control
    {
      // Passes this window as the root to the helper.
      WpfHelpers.ApplyTemplateExceptNamed<T>(this, resourceName, skipNames);
    }
    /// <summary>
    /// 指定したウィンドウ内の指定したコントロールの指定プロパティを一括設定します。
    /// </summary>
    protected void ApplyTemplateExceptTypes<T>(string resourceName, System.Type[] skipTypes) where T : System.Windows.Controls.Control
    {
      WpfHelpers.ApplyTemplateExceptTypes<T>(this, resourceName, skipTypes);
    }
    #endregion

    #region E6その他イベントメソッド
    /// <summary>
    /// イベント例外発生時処理実行メソッド
    /// </summary>
    protected void ReportError(System.Exception e, string message)
    {
      // With no handler registered, the exception and message are dropped.
      GetErrorHandler()?.Invoke(e, message);
    }
    #endregion
  }
}
