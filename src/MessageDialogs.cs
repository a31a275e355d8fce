using System;
using System.Windows;
using Morph.CSContracts.Util;

/// <summary>
/// Represents a series of message boxes.
/// </summary>
internal static class MessageDialogs
{
    #region Private Declarations

    /// <summary>
    /// A single flag, not a counter, so a nested dialog closing clears it while the outer one is
    /// still open.
    /// </summary>
    private static bool dialogActive;
    private static EventHandler dialogOpening;
    private static EventHandler dialogClosing;
    #endregion

    #region Public Methods

    /// <summary>
    /// Gets a value indicating whether any message boxes are currently shown.
    /// </summary>
    public static bool IsDialogActive() => dialogActive;

    /// <summary>
    /// Sets a value indicating whether any message boxes are currently shown.
    /// </summary>
    public static void SetDialogActive(bool value) => dialogActive = value;

    /// <summary>
    /// An information message is displayed.
    /// </summary>
    public static void ShowInformation(string message)
    {
        // The cast picks the Window overload so this call raises the opening and closing events.
        ShowInformation(message, (Window)null);
    }

    /// <summary>
    /// An information message is displayed.
    /// </summary>
    public static void ShowInformation(string message, DependencyObject owner)
    {
        Window parentWindow = null;

        if (owner != null)
        {
            // A null owner or one not in a window gives a null parent, which is passed on as an
            // unowned message box.
            parentWindow = Window.GetWindow(owner);
        }

        ShowInformation(message, parentWindow);
    }

    /// <summary>
    /// An information message is displayed.
    /// </summary>
    public static void ShowInformation(string message, Window owner)
    {
        // Opening is raised before the flag is set and closing after it is cleared, so handlers
        // see the flag false in both.
        RaiseDialogOpening();
        SetDialogActive(true);
        // If the message box throws, the flag stays true and no closing event is raised.
        MessageBoxUtil.InformationMessageBox(message, null, owner);
        SetDialogActive(false);
        RaiseDialogClosing();
    }

    /// <summary>
    /// An error message is displayed.
    /// </summary>
    public static void ShowError(string message)
    {
        // The cast picks the Window overload so this call raises the opening and closing events.
        ShowError(message, (Window)null);
    }

    /// <summary>
    /// An error message is displayed.
    /// </summary>
    public static void ShowError(string message, DependencyObject owner)
    {
        Window parentWindow = null;

        if (owner != null)
        {
            parentWindow = Window.GetWindow(owner);
        }

        ShowError(message, parentWindow);
    }

    /// <summary>
    /// An error message is displayed.
    /// </summary>
    public static void ShowError(string message, Window owner)
    {
        RaiseDialogOpening();
        SetDialogActive(true);
        MessageBoxUtil.ErrorMessageBox(message, null, owner);
        SetDialogActive(false);
        RaiseDialogClosing();
    }

    /// <summary>
    /// A yes-no message is displayed.
    /// </summary>
    public static bool ConfirmYesNo(string message, DependencyObject owner)
    {
        Window parentWindow = null;

        if (owner != null)
        {
            parentWindow = Window.GetWindow(owner);
        }

        return ConfirmYesNo(message, parentWindow);
    }

    /// <summary>
    /// A yes-no message is displayed.
    /// </summary>
    public static bool ConfirmYesNo(string message, Window owner)
    {
        RaiseDialogOpening();
        SetDialogActive(true);
        bool result = MessageBoxUtil.YesNoMessageBox(message, null, owner);
        SetDialogActive(false);
        RaiseDialogClosing();
        return result;
    }

    /// <summary>
    /// A yes-no-cancel message is displayed.
    /// </summary>
    public static bool? ConfirmYesNoCancel(string message, Window owner)
    {
        RaiseDialogOpening();
        SetDialogActive(true);
        // Null is returned for cancel, so callers must distinguish it from false.
        bool? result = MessageBoxUtil.YesNoCancelMessageBox(message, null, owner);
        SetDialogActive(false);
        RaiseDialogClosing();
        return result;
    }

    /// <summary>
    /// A yes-no-cancel message is displayed.
    /// </summary>
    public static bool? ConfirmYesNoCancel(string message, DependencyObject owner)
    {
        Window parentWindow = null;

        if (owner != null)
        {
            parentWindow = Window.GetWindow(owner);
        }

        return ConfirmYesNoCancel(message, parentWindow);
    }

    /// <summary>
    /// Adds a handler that is called before a message is shown.
    /// </summary>
    public static void AddDialogOpeningHandler(EventHandler handler)
    {
        dialogOpening += handler;
    }

    /// <summary>
    /// Removes a handler that is called before a message is shown.
    /// </summary>
    public static void RemoveDialogOpeningHandler(EventHandler handler)
    {
        dialogOpening -= handler;
    }

    /// <summary>
    /// Adds a handler that is called after a message has been closed.
    /// </summary>
    public static void AddDialogClosingHandler(EventHandler handler)
    {
        dialogClosing += handler;
    }

    /// <summary>
    /// Removes a handler that is called after a message has been closed.
    /// </summary>
    public static void RemoveDialogClosingHandler(EventHandler handler)
    {
        dialogClosing -= handler;
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// Notifies that a message is about to be shown.
    /// </summary>
    private static void RaiseDialogOpening()
    {
        // The sender is null because the class is static.
        dialogOpening?.Invoke(null, EventArgs.Empty);
    }

    /// <summary>
    /// Notifies that a message has been closed.
    /// </summary>
    private static void RaiseDialogClosing()
    {
        dialogClosing?.Invoke(null, EventArgs.Empty);
    }

    #endregion
}
