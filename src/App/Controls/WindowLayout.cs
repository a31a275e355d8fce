using System.Windows;
using Morph.CSContracts;

namespace App.Controls
{
    /// <summary>
    /// Keeps a window's place and size in a LocationAndSize.
    /// </summary>
    internal static class WindowLayout
    {
        /// <summary>
        /// Saves the window's place and size into the location, or with save false puts the window
        /// there. A location without a place leaves the window where WPF puts it.
        /// </summary>
        public static void Sync(Window window, LocationAndSize location, bool save = true)
        {
            if (save)
            {
                if (!window.IsLoaded)
                {
                    // A window that was never shown has no place or size to keep.
                    return;
                }
                Rect bounds = window.WindowState == WindowState.Normal ? new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight) : window.RestoreBounds;
                location.Left = bounds.Left;
                location.Top = bounds.Top;
                location.Width = bounds.Width;
                location.Height = bounds.Height;
                return;
            }

            window.Width = location.Width;
            window.Height = location.Height;
            if (!double.IsNaN(location.Left) && !double.IsNaN(location.Top))
            {
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Left = location.Left;
                window.Top = location.Top;
            }
        }
    }
}
