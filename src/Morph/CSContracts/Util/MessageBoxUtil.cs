/*
 * Shows WPF message boxes for information, errors, and yes/no or yes/no/cancel questions. Each
 * public method only fixes the buttons and icon, then turns the MessageBoxResult into nothing, a
 * bool or a nullable bool. All of them go through one private Show, which picks the owner overload
 * and fills a null caption.
 */
using System.Windows;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// Message boxes over an owner window (or none); the caption defaults to the program's name.
    /// </summary>
    internal static class MessageBoxUtil
    {
        public static void InformationMessageBox(string message, string caption, Window owner)
        {
            Show(message, caption, owner, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static void ErrorMessageBox(string message, string caption, Window owner)
        {
            Show(message, caption, owner, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static bool YesNoMessageBox(string message, string caption, Window owner)
        {
            return Show(message, caption, owner, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// True for yes, false for no, null for cancel.
        /// </summary>
        public static bool? YesNoCancelMessageBox(string message, string caption, Window owner)
        {
            MessageBoxResult result = Show(message, caption, owner, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            // Cancel is tested first so it becomes null; every other result becomes true only when
            // it is Yes.
            return result == MessageBoxResult.Cancel ? (bool?)null : result == MessageBoxResult.Yes;
        }

        private static MessageBoxResult Show(string message, string caption, Window owner, MessageBoxButton buttons, MessageBoxImage image)
        {
            // Only null is replaced by the product name; an empty caption is shown as it is.
            caption = caption ?? WpfUtil.GetApplicationProductName();
            // With no owner the box is tied to no window; with one, it is modal to that window.
            return owner == null ? MessageBox.Show(message, caption, buttons, image) : MessageBox.Show(owner, message, caption, buttons, image);
        }
    }
}
