using App.Controls;
using System;
using System.Windows.Controls;
using System.Windows.Media;

/// <summary>
/// Hosts a VirtualRowGrid inside a drag scroll viewer and forwards its settings under different
/// names.
/// </summary>
internal class ScrollableHost : UserControl
{
    private VirtualRowGrid mMultiViewControl;

    public ScrollableHost()
    {
        this.IsTabStop = false;

        mMultiViewControl = new VirtualRowGrid();
        DragScrollViewer scrollViewer = ControlFactory.CreateScrollViewer(mMultiViewControl, true, null, ScrollBarVisibility.Auto, ScrollBarVisibility.Auto);
        // The grid is given its scroll viewer so it can drive scrolling itself.
        mMultiViewControl.ScrollOwner = scrollViewer;

        Content = scrollViewer;
        SizeChanged += ScrollableHost_SizeChanged;
        Background = (Brush)FindResource("WindowBackground");
    }

    public void SetShowHeader(bool value)
    {
        mMultiViewControl.RebuildRows(value);
    }

    public void Refresh()
    {
        mMultiViewControl.UpdateRowValues();
    }

    public void Reset()
    {
        mMultiViewControl.FocusFirstRow();
    }

    /// <summary>
    /// Forwards to the grid's total row count, not a selection.
    /// </summary>
    public int GetSelectedIndex()
    {
        return mMultiViewControl.GetTotalRowCount();
    }
    public void SetSelectedIndex(int value)
    {
        mMultiViewControl.SetTotalRowCount(value);
    }

    public bool GetIsReadOnly()
    {
        return mMultiViewControl.GetUseRadioButtons();
    }
    public void SetIsReadOnly(bool value)
    {
        mMultiViewControl.SetUseRadioButtons(value);
    }

    public Func<int, string> GetTextFormatter()
    {
        return mMultiViewControl.GetTextProvider();
    }
    public void SetTextFormatter(Func<int, string> value)
    {
        mMultiViewControl.SetCheckedProvider(value);
    }

    public Func<int, string> GetHeaderFormatter()
    {
        return mMultiViewControl.GetLabelProvider();
    }
    public void SetHeaderFormatter(Func<int, string> value)
    {
        mMultiViewControl.SetLabelProvider(value);
    }

    public Func<int, string> GetTooltipFormatter()
    {
        return mMultiViewControl.GetTooltipProvider();
    }
    public void SetTooltipFormatter(Func<int, string> value)
    {
        mMultiViewControl.SetTooltipProvider(value);
    }

    public Func<int, bool> GetIsEnabledPredicate()
    {
        return mMultiViewControl.GetCheckedProvider();
    }
    public void SetIsEnabledPredicate(Func<int, bool> value)
    {
        mMultiViewControl.SetCheckedProvider(value);
    }

    public Action<int, bool> GetSelectionChanged()
    {
        return mMultiViewControl.GetCheckChangedHandler();
    }
    public void SetSelectionChanged(Action<int, bool> value)
    {
        mMultiViewControl.SetCheckChangedHandler(value);
    }

    public Func<int, ImageSource> GetImageProvider()
    {
        return mMultiViewControl.GetImageProvider();
    }
    public void SetImageProvider(Func<int, ImageSource> value)
    {
        mMultiViewControl.SetCheckedProvider(value);
    }

    public Func<int, string> GetItemLabelFormatter()
    {
        return mMultiViewControl.GetImageTooltipProvider();
    }
    public void SetItemLabelFormatter(Func<int, string> value)
    {
        mMultiViewControl.SetImageTooltipProvider(value);
    }

    public Action<int, bool> GetItemClicked()
    {
        return mMultiViewControl.GetDoubleClickHandler();
    }
    public void SetItemClicked(Action<int, bool> value)
    {
        mMultiViewControl.SetDoubleClickHandler(value);
    }

    public bool GetIsMultiSelect()
    {
        return mMultiViewControl.GetShowImages();
    }
    public void SetIsMultiSelect(bool value)
    {
        mMultiViewControl.SetShowImages(value);
    }

    public double GetSpacing()
    {
        return mMultiViewControl.GetImageWidth();
    }
    public void SetSpacing(double value)
    {
        mMultiViewControl.SetImageWidth(value);
    }

    public double GetItemWidth()
    {
        return mMultiViewControl.GetImageHeight();
    }
    public void SetItemWidth(double value)
    {
        mMultiViewControl.SetImageHeight(value);
    }

    #region On Events

    private void ScrollableHost_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
    {
        // Every resize rebuilds rows with false, the same value SetShowHeader passes for no
        // header.
        mMultiViewControl.RebuildRows(false);
    }

    #endregion On Events
}
