using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Util;

/* Contains static helper methods. */
public static class WpfHelpers
{
    /* Checks if the point is far enough away from the other point to start a drag. */
    public static Boolean IsBeyondDragThreshold(Point start, Point end, Double? minHorizontalDistance, Double? minVerticalDistance)
    {
        // The distances are made absolute so that a drag in any direction counts, e.g. start
        // (10,10) and end (4,30) give x = 6 and y = 20.
        var x = start.X - end.X;
        var y = start.Y - end.Y;

        if (x < 0)
        {
            x = -x;
        }

        if (y < 0)
        {
            y = -y;
        }

        // A null minimum falls back to the system drag distance, so callers can pass null to get
        // the platform default.
        if (!minHorizontalDistance.HasValue)
        {
            minHorizontalDistance = SystemParameters.MinimumHorizontalDragDistance;
        }

        if (!minVerticalDistance.HasValue)
        {
            minVerticalDistance = SystemParameters.MinimumVerticalDragDistance;
        }

        // Passing the threshold on either axis is enough; with minimums of 20, a move of 6 across
        // and 20 down starts a drag.
        return x >= minHorizontalDistance.Value || y >= minVerticalDistance.Value;
    }

    /* Replaces the template of all controls of the given type within the specified FrameworkElement with the
     * control template with the passed in name, except for controls with one of the passed in names. */
    public static void ApplyTemplateExceptNamed<T>(FrameworkElement element, String resourceName, params String[] skipNames) where T : Control
    {
        foreach (var control in WpfUtil.FindVisualChildren<T>(element))
        {
            // Controls are skipped by their Name, so unnamed controls are always given the
            // template unless the skip list holds an empty name.
            if (!skipNames.Contains(control.Name))
            {
                // The resource lookup runs once per matching control and throws if no resource of
                // that name is found from the element.
                control.Template = (ControlTemplate)element.FindResource(resourceName);
            }
        }
    }

    /* Replaces the template of all controls of the given type within the specified FrameworkElement with the
     * control template with the passed in name, except for controls of one of the passed in types. */
    public static void ApplyTemplateExceptTypes<T>(FrameworkElement element, String resourceName, params Type[] skipTypes) where T : Control
    {
        foreach (var control in WpfUtil.FindVisualChildren<T>(element))
        {
            if (!skipTypes.Contains(control.GetType()))
            {
                control.Template = (ControlTemplate)element.FindResource(resourceName);
            }
        }
    }

    /* Invokes a method on the control of the specified item in the items control. */
    public static void InvokeOnItemControl(ItemsControl itemsControl, Object item, String controlName)
    {
        var itemControl = WpfUtil.FindItemControl(itemsControl, item, controlName, false);
        if (itemControl != null)
        {
            ReflectionUtil.InvokeInstanceMethod(itemControl, ResourceStrings.GetString(1641158258), null);
        }
    }

    /* Invokes a method on the control of the item at the specified position in the items control. */
    public static void InvokeOnItemControlAt(ItemsControl itemsControl, Int32 itemNumber, String controlName)
    {
        var itemControl = WpfUtil.FindItemControl(itemsControl, itemNumber, controlName, false);
        if (itemControl != null)
        {
            ReflectionUtil.InvokeInstanceMethod(itemControl, ResourceStrings.GetString(1641158258), null);
        }
    }

    /* Returns a rectangle with the same values as the passed in input, except that a whole-numbered X and Y are
     * moved by a half-pixel. */
    public static Rect SnapRectToPixels(Rect rect)
    {
        return new Rect(SnapToPixel(rect.X), SnapToPixel(rect.Y), rect.Width, rect.Height);
    }

    /* Adds a half-pixel to the passed in double if it is a whole number. */
    public static Double SnapToPixel(Double d)
    {
        // Only whole numbers move; for example 3.0 becomes 3.5 and 3.25 stays 3.25.
        return NumberUtil.IsWholeNumber(d) ? d + 0.5 : d;
    }

    /* Gets the data of the given type from an IDataObject, or the default value if there is none. */
    public static T TryGetData<T>(IDataObject dataObject)
    {
        // Any failure while reading or casting the data is swallowed and gives default(T), so a
        // null result can mean either no data or a failed read.
        try
        {
            return dataObject.GetDataPresent(typeof(T)) ? (T)dataObject.GetData(typeof(T)) : default(T);
        }
        catch
        {
            return default(T);
        }
    }

    /* Gets the data in the given format from an IDataObject, or the default value if there is none. */
    public static T TryGetDataByFormat<T>(IDataObject dataObject, String format)
    {
        try
        {
            return dataObject.GetDataPresent(format) ? (T)dataObject.GetData(format) : default(T);
        }
        catch
        {
            return default(T);
        }
    }

    /* Abbreviates for display the first lines of the passed in text. */
    public static String AbbreviateFirstLines(String text)
    {
        // Null, empty and single-line text all return an empty string, so only text with at least
        // one line break yields a preview.
        if (!String.IsNullOrEmpty(text))
        {
            // Only whether a break exists matters here; the index itself is not used after the
            // checks.
            var breakIndex = text.IndexOf(Environment.NewLine);

            if (breakIndex == -1)
            {
                breakIndex = text.IndexOf('\n');
            }

            if (breakIndex == -1)
            {
                breakIndex = text.IndexOf('\x000B');
            }

            if (breakIndex == -1)
            {
                breakIndex = text.IndexOf('\x000C');
            }

            if (breakIndex == -1)
            {
                breakIndex = text.IndexOf('\r');
            }

            if (breakIndex > -1)
            {
                // Environment.NewLine comes first among the separators so a CRLF pair splits once
                // rather than leaving an empty line between its two characters.
                var firstThreeLines = text.Split(new[] { Environment.NewLine, "\n", "\v", "\f", "\r" }, StringSplitOptions.None).Take(3).ToArray();
                for (var i = 0; i <= firstThreeLines.Length - 1; i++)
                {
                    // Each of the at most three lines is cut to 150 characters with an ellipsis.
                    firstThreeLines[i] = StringUtil.AbbreviateWithEllipsis(firstThreeLines[i], 150);
                }

                return String.Join(Environment.NewLine, firstThreeLines);
            }
        }

        return String.Empty;
    }
}
