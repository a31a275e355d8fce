/*
 * Keeps one process-wide busy indicator in static state: an owner window, two optional callbacks
 * and the current WaitWindow. ShowBusy closes any earlier wait window, runs the update check and
 * the opening callback, then creates and shows a new one. CloseBusy is reached directly or when
 * the wait window is cancelled. It runs the apply step and the closing callback, then clears the
 * reference that IsBusy tests.
 */
using App.Controls;
using System;
using System.Threading;
using System.Windows;

internal static class DialogHost
{
    #region Private Fields

    private static Window mOwnerWindow;

    private static Action mOpeningAction;
    private static Action mClosingAction;
    private static WaitWindow mWaitWindow;

    #endregion Private Fields

    #region Public Methods

    public static Window GetWindow()
    {
        return mOwnerWindow;
    }
    public static void SetWindow(Window value)
    {
        mOwnerWindow = value;
    }

    public static Action GetOpenAction()
    {
        return mOpeningAction;
    }
    public static void SetOpenAction(Action value)
    {
        mOpeningAction = value;
    }

    public static Action GetCloseAction()
    {
        return mClosingAction;
    }
    public static void SetCloseAction(Action value)
    {
        mClosingAction = value;
    }

    /// <summary>
    /// A null ownerWindow falls back to the registered window. A delayMillis above zero starts
    /// polling, and zero or below calls ShowDialog directly.
    /// </summary>
    public static void ShowBusy(string title, CancellationTokenSource cancellationTokenSource, Window ownerWindow, int delayMillis)
    {
        if (mWaitWindow != null)
        {
            mWaitWindow.CompleteAndClose();
        }

        if (GetWindow() is IUpdateChecker updateChecker)
        {
            updateChecker.CheckForUpdates();
        }

        GetOpenAction()?.Invoke();

        if (ownerWindow == null)
        {
            ownerWindow = GetWindow();
        }

        mWaitWindow = new WaitWindow(title, ownerWindow, cancellationTokenSource);
        // Cancelling goes through CloseBusy, so the apply step and closing callback run and IsBusy
        // turns false.
        mWaitWindow.AddCancelledHandler((_, __) => CloseBusy());
        if (delayMillis > 0)
        {
            mWaitWindow.StartPolling(delayMillis);
        }
        else
        {
            mWaitWindow.ShowDialog();
        }
    }

    /// <summary>
    /// Runs the update step and the closing callback even when no wait window is open.
    /// </summary>
    public static void CloseBusy()
    {
        if (GetWindow() is IUpdateChecker updateChecker)
        {
            updateChecker.ApplyUpdate();
        }

        GetCloseAction()?.Invoke();

        if (mWaitWindow != null)
        {
            mWaitWindow.CompleteAndClose();
        }
        mWaitWindow = null;
    }

    public static bool IsBusy()
    {
        return mWaitWindow != null;
    }

    #endregion Public Methods
}
