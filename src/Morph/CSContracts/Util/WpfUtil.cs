/*
 * Gathers independent WPF helpers. Some read the program's version and product name from this
 * assembly's attributes. Others show, enable or lay out elements in a Grid, or build
 * FormattedText. The rest hit-test and walk the visual tree, sort and group an ItemsControl's
 * view, and clear window style bits through user32. The FormattedText overloads all end in the one
 * that applies bold, and GetTrimmedPath measures its candidates with it. The window-style calls
 * need a window whose native handle already exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;

namespace Morph.CSContracts.Util
{
    internal static class WpfUtil
    {
        /// <summary>
        /// The version of this program (its AssemblyVersion).
        /// </summary>
        public static Version GetApplicationVersion()
        {
            // The version is read from the assembly that holds WpfUtil, not from whichever
            // assembly started the process.
            return typeof(WpfUtil).Assembly.GetName().Version;
        }

        /// <summary>
        /// The version as major.minor.build.
        /// </summary>
        public static string GetApplicationVersionStringShort()
        {
            return GetApplicationVersion().ToString(3);
        }

        public static string GetApplicationProductName()
        {
            // MessageBoxUtil shows this name as its caption whenever none is given.
            return typeof(WpfUtil).Assembly.GetCustomAttribute<AssemblyProductAttribute>().Product;
        }

        public static void SetVisibility(bool visible, params UIElement[] elements)
        {
            foreach (UIElement element in elements)
            {
                // Collapsed rather than Hidden, so a hidden element takes no space in layout.
                element.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public static void EnableControls(bool enabled, params UIElement[] elements)
        {
            foreach (UIElement element in elements)
            {
                element.IsEnabled = enabled;
            }
        }

        public static void AddGridColumns(Grid grid, params GridLength[] widths)
        {
            foreach (GridLength width in widths)
            {
                // Columns are appended after any already defined, so the new ones take the next
                // indexes in order.
                grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition() { Width = width });
            }
        }

        public static void AddGridRows(Grid grid, params GridLength[] heights)
        {
            foreach (GridLength height in heights)
            {
                // Each row is appended through the AddGridRow extension below, after any existing
                // rows.
                grid.AddGridRow(height);
            }
        }

        public static void AddGridRow(this Grid grid, GridLength height)
        {
            grid.RowDefinitions.Add(new RowDefinition() { Height = height });
        }

        public static void AddToGrid(this UIElement element, Grid grid, int column, int row, int columnSpan = 1, int rowSpan = 1)
        {
            // Grid reads these attached properties at layout time; a column or row past the last
            // defined one is placed in the last one.
            Grid.SetColumn(element, column);
            Grid.SetRow(element, row);
            Grid.SetColumnSpan(element, columnSpan);
            Grid.SetRowSpan(element, rowSpan);
            grid.Children.Add(element);
        }

        /// <summary>
        /// Lays out a text within a box, aligned, cut with an ellipsis where it does not fit when
        /// trim is set.
        /// </summary>
        public static FormattedText FormatText(string text, Typeface typeface, double fontSize, bool bold, double maxWidth, double maxHeight, TextAlignment alignment, Brush brush, bool trim)
        {
            // The plain layout with font and weight comes first; the box, alignment and trimming
            // are set on it afterwards.
            FormattedText formattedText = FormatText(text, typeface, fontSize, bold, brush);
            // Clamping to at least 1 keeps a zero or negative box from reaching FormattedText: a
            // maxWidth of 0 gives 1.
            formattedText.MaxTextWidth = Math.Max(1, maxWidth);
            formattedText.MaxTextHeight = Math.Max(1, maxHeight);
            formattedText.TextAlignment = alignment;
            if (trim)
            {
                // CharacterEllipsis cuts at a character boundary, not at a word.
                formattedText.Trimming = TextTrimming.CharacterEllipsis;
            }
            return formattedText;
        }

        public static FormattedText FormatText(string text, string fontFamily, double fontSize, bool bold, Brush brush)
        {
            return FormatText(text, new Typeface(fontFamily), fontSize, bold, brush);
        }

        public static FormattedText FormatText(string text, Typeface typeface, double fontSize, bool bold, Brush brush)
        {
            if (bold)
            {
                // Only the weight is swapped; family, style and stretch are kept. A call without
                // bold keeps the typeface's own weight.
                typeface = new Typeface(typeface.FontFamily, typeface.Style, FontWeights.Bold, typeface.Stretch);
            }
            // Null text is laid out as an empty string, in the current culture, left to right, at
            // 1.0 pixels per DIP.
            return new FormattedText(text ?? string.Empty, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, brush, 1.0);
        }

        public static bool IsDesignMode()
        {
            // The check is made on a new DependencyObject, so it needs no element from the caller.
            return DesignerProperties.GetIsInDesignMode(new DependencyObject());
        }

        /// <summary>
        /// The element at the point; a part of a control's template stands for the control.
        /// </summary>
        public static object ObjectFromPoint(UIElement reference, Point point)
        {
            // InputHitTest gives the topmost element that takes input at the point, relative to
            // reference, or null; a result that is not a DependencyObject also becomes null.
            DependencyObject hit = reference.InputHitTest(point) as DependencyObject;
            // A Border inside a Button's template steps up to the Button. The loop stops at an
            // element not made by a template, or at one that is not a FrameworkElement.
            while (hit is FrameworkElement element && element.TemplatedParent != null)
            {
                hit = element.TemplatedParent;
            }
            return hit;
        }

        /// <summary>
        /// The text without its access key marks: "_Open" gives "Open", "a__b" gives "a_b".
        /// </summary>
        public static string RemoveMnemonic(string text)
        {
            // Doubled underscores are first hidden as NUL so the single-underscore removal cannot
            // eat them, then turned back into one. "a__b" becomes "a\0b", stays so, then gives
            // "a_b". A NUL already in the text also comes out as an underscore.
            return text == null ? null : text.Replace("__", "\0").Replace("_", string.Empty).Replace("\0", "_");
        }

        /// <summary>
        /// These are the values of the Win32 constants of the same names, used with the
        /// window-style calls below.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 0x10000;
        private const int WS_MINIMIZEBOX = 0x20000;

        /// <summary>
        /// GetWindowLong and SetWindowLong read and write the window's 32-bit style word.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr handle, int index);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr handle, int index, int value);

        public static void RemoveWindowMinimizeButton(Window window)
        {
            RemoveWindowStyle(window, WS_MINIMIZEBOX);
        }

        public static void RemoveWindowMaximizeButton(Window window)
        {
            RemoveWindowStyle(window, WS_MAXIMIZEBOX);
        }

        private static void RemoveWindowStyle(Window window, int style)
        {
            // WindowInteropHelper.Handle is IntPtr.Zero until the native window exists, so this
            // must run after SourceInitialized or after the window is shown.
            IntPtr handle = new WindowInteropHelper(window).Handle;
            // Read, mask, write: only the given bit is cleared, and every other style bit is kept.
            SetWindowLong(handle, GWL_STYLE, GetWindowLong(handle, GWL_STYLE) & ~style);
        }

        public static void CenterOwner(Window window)
        {
            if (window.Owner != null)
            {
                // Uses ActualWidth and ActualHeight, which are 0 before the first layout. With the
                // owner at Left 100 and 800 wide, a 400-wide window gets Left 100 + (800 − 400) /
                // 2 = 300.
                window.Left = window.Owner.Left + (window.Owner.ActualWidth - window.ActualWidth) / 2;
                window.Top = window.Owner.Top + (window.Owner.ActualHeight - window.ActualHeight) / 2;
            }
        }

        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject parent)
        {
            // Depth-first, pre-order and lazy: each child is yielded before its descendants, then
            // its next sibling; the tree is read only as the caller enumerates.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                {
                    yield return found;
                }
                foreach (T descendant in FindVisualChildren<T>(child))
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// The element of this name in the container of the item; null where there is none, unless
        /// throwIfMissing.
        /// </summary>
        public static object FindItemControl(ItemsControl itemsControl, object item, string name, bool throwIfMissing)
        {
            // ContainerFromItem gives null when the item has no generated container, and FindNamed
            // then treats the name as not found.
            return FindNamed(itemsControl.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement, name, throwIfMissing);
        }

        public static object FindItemControl(ItemsControl itemsControl, int index, string name, bool throwIfMissing)
        {
            return FindNamed(itemsControl.ItemContainerGenerator.ContainerFromIndex(index) as FrameworkElement, name, throwIfMissing);
        }

        private static object FindNamed(FrameworkElement container, string name, bool throwIfMissing)
        {
            // The first element in depth-first order whose Name matches exactly wins. The
            // container itself is never tested, since the search starts at its children.
            object found = container == null ? null : FindVisualChildren<FrameworkElement>(container).FirstOrDefault(element => element.Name == name);
            if (found == null && throwIfMissing)
            {
                // The exception message is the missing name.
                throw new InvalidOperationException(name);
            }
            return found;
        }

        public static T FindParentByType<T>(DependencyObject child)
        {
            // The search starts at the parent, so the child itself never matches even when it is a
            // T.
            DependencyObject parent = VisualTreeHelper.GetParent(child);
            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            // With no matching ancestor, parent is null, which for a reference type T gives null.
            return (T)(object)parent;
        }

        /// <summary>
        /// Sorts the items by the property; no direction removes the sort.
        /// </summary>
        public static void SortItemsControl(ItemsControl itemsControl, string propertyName, ListSortDirection? direction)
        {
            // Clearing first keeps at most one sort description, so a null direction leaves the
            // items unsorted.
            itemsControl.Items.SortDescriptions.Clear();
            if (direction.HasValue)
            {
                itemsControl.Items.SortDescriptions.Add(new SortDescription(propertyName, direction.Value));
            }
        }

        public static void AddGroupingToItemsControl(ItemsControl itemsControl, string propertyName)
        {
            // Descriptions are added, not replaced, so repeated calls nest groups in the order of
            // the calls.
            itemsControl.Items.GroupDescriptions.Add(new PropertyGroupDescription(propertyName));
        }

        public static void RemoveGroupingsFromItemsControl(ItemsControl itemsControl)
        {
            itemsControl.Items.GroupDescriptions.Clear();
        }

        /// <summary>
        /// The path, with its middle cut out and an ellipsis put in, where it is wider than maxWidth.
        /// </summary>
        public static string GetTrimmedPath(string path, double maxWidth, FontFamily fontFamily, double fontSize, Brush foreground)
        {
            Typeface typeface = new Typeface(fontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
            string trimmed = path;
            // Each pass cuts one more character from the middle of the original path and measures
            // again. It stops when the text fits or the cut reaches the path's length, and the
            // last candidate may still be too wide. An empty path is returned unchanged.
            for (int cut = 1; cut < path.Length && FormatText(trimmed, typeface, fontSize, false, foreground).Width > maxWidth; cut++)
            {
                int start = (path.Length - cut) / 2;
                // For "C:\abcdef" with cut 2, start = (9 − 2) / 2 = 3, which gives "C:\...cdef".
                // The first passes are longer than the path itself, because the ellipsis adds
                // three characters.
                trimmed = path.Substring(0, start) + "..." + path.Substring(start + cut);
            }
            return trimmed;
        }
    }
}
