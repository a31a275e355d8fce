/*
 * Wraps a VirtualRowGrid in a scroll viewer built by ControlFactory and exposes the grid's
 * settings through its own getters and setters. Callers supply callbacks keyed by row index for
 * text, labels, tooltips, checked state, images and image tooltips, plus handlers for check
 * changes and double clicks. RebuildRows and Refresh then have the grid rebuild its rows or update
 * their values. A resize also triggers a rebuild.
 */
using App.Controls;
using System;
using System.Windows.Controls;
using System.Windows.Media;

/// <summary>
/// Hosts a VirtualRowGrid inside a drag scroll viewer and forwards its settings.
/// </summary>
internal class ScrollableHost : UserControl
{
    private VirtualRowGrid rowGrid;

    public ScrollableHost()
    {
        // Tab navigation skips the host control itself.
        this.IsTabStop = false;

        rowGrid = new VirtualRowGrid();
        DragScrollViewer scrollViewer = ControlFactory.CreateScrollViewer(rowGrid, true, null, ScrollBarVisibility.Auto, ScrollBarVisibility.Auto);
        // Gives the grid a reference to the viewer that contains it.
        rowGrid.ScrollOwner = scrollViewer;

        Content = scrollViewer;
        SizeChanged += ScrollableHost_SizeChanged;
        // FindResource throws if the brush key is not found.
        Background = (Brush)FindResource("WindowBackground");
    }

    /// <summary>
    /// Passes the caller's flag unchanged; the resize handler always passes false instead.
    /// </summary>
    public void RebuildRows(bool resetOffset)
    {
        rowGrid.RebuildRows(resetOffset);
    }

    public void Refresh()
    {
        rowGrid.UpdateRowValues();
    }

    public void FocusFirstRow()
    {
        rowGrid.FocusFirstRow();
    }

    public int GetTotalRowCount()
    {
        return rowGrid.GetTotalRowCount();
    }
    public void SetTotalRowCount(int value)
    {
        rowGrid.SetTotalRowCount(value);
    }

    public bool GetUseRadioButtons()
    {
        return rowGrid.GetUseRadioButtons();
    }
    public void SetUseRadioButtons(bool value)
    {
        rowGrid.SetUseRadioButtons(value);
    }

    /// <summary>
    /// The names differ across the boundary: TextFormatter maps to the grid's TextProvider,
    /// TooltipFormatter to TooltipProvider, and SelectionChanged to CheckChangedHandler.
    /// </summary>
    public Func<int, string> GetTextFormatter()
    {
        return rowGrid.GetTextProvider();
    }
    public void SetTextFormatter(Func<int, string> value)
    {
        rowGrid.SetTextProvider(value);
    }

    public Func<int, string> GetLabelProvider()
    {
        return rowGrid.GetLabelProvider();
    }
    public void SetLabelProvider(Func<int, string> value)
    {
        rowGrid.SetLabelProvider(value);
    }

    public Func<int, string> GetTooltipFormatter()
    {
        return rowGrid.GetTooltipProvider();
    }
    public void SetTooltipFormatter(Func<int, string> value)
    {
        rowGrid.SetTooltipProvider(value);
    }

    public Func<int, bool> GetCheckedProvider()
    {
        return rowGrid.GetCheckedProvider();
    }
    public void SetCheckedProvider(Func<int, bool> value)
    {
        rowGrid.SetCheckedProvider(value);
    }

    public Action<int, bool> GetSelectionChanged()
    {
        return rowGrid.GetCheckChangedHandler();
    }
    public void SetSelectionChanged(Action<int, bool> value)
    {
        rowGrid.SetCheckChangedHandler(value);
    }

    public Func<int, ImageSource> GetImageProvider()
    {
        return rowGrid.GetImageProvider();
    }
    public void SetImageProvider(Func<int, ImageSource> value)
    {
        rowGrid.SetImageProvider(value);
    }

    public Func<int, string> GetImageTooltipProvider()
    {
        return rowGrid.GetImageTooltipProvider();
    }
    public void SetImageTooltipProvider(Func<int, string> value)
    {
        rowGrid.SetImageTooltipProvider(value);
    }

    public Action<int, bool> GetDoubleClickHandler()
    {
        return rowGrid.GetDoubleClickHandler();
    }
    public void SetDoubleClickHandler(Action<int, bool> value)
    {
        rowGrid.SetDoubleClickHandler(value);
    }

    public bool GetShowImages()
    {
        return rowGrid.GetShowImages();
    }
    public void SetShowImages(bool value)
    {
        rowGrid.SetShowImages(value);
    }

    public double GetImageWidth()
    {
        return rowGrid.GetImageWidth();
    }
    public void SetImageWidth(double value)
    {
        rowGrid.SetImageWidth(value);
    }

    public double GetImageHeight()
    {
        return rowGrid.GetImageHeight();
    }
    public void SetImageHeight(double value)
    {
        rowGrid.SetImageHeight(value);
    }

    #region On Events

    private void ScrollableHost_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
    {
        // Every resize rebuilds rows with false, which keeps the scroll offset.
        rowGrid.RebuildRows(false);
    }

    #endregion On Events
}
