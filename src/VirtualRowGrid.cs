using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using App.Controls;
using Morph.CSContracts.Util;

/// <summary>
/// Grid that represents the collection of buttons being displayed by the control.
/// </summary>
internal sealed class VirtualRowGrid : Grid, IScrollInfo
{
    #region Private Declarations

    private int totalRowCount;
    private int firstVisibleRow;
    private int visibleRowCount;
    private Func<int, bool> checkedProvider;
    private Func<int, string> textProvider;
    private Func<int, string> labelProvider;
    private Func<int, string> tooltipProvider;
    private Action<int, bool> checkChangedHandler;
    private Func<int, ImageSource> imageProvider;
    private Func<int, string> imageTooltipProvider;
    private Action<int, bool> doubleClickHandler;
    private Point offset = new Point(0, 0);
    private Size extent = new Size(0, 0);
    private Size viewport = new Size(0, 0);
    private bool showImages;
    private double imageWidth;
    private double imageHeight;
    private bool useRadioButtons;
    private bool canVerticallyScroll;
    private bool canHorizontallyScroll;
    private ScrollViewer scrollOwner;
    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the grid class.
    /// </summary>
    public VirtualRowGrid()
    {
        // With Once, Tab enters the list a single time instead of stopping on every row button.
        KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.Once);
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Gets the function that returns a value indicating whether the specified button is checked.
    /// </summary>
    public Func<int, bool> GetCheckedProvider() => checkedProvider;

    /// <summary>
    /// Sets the function that returns a value indicating whether the specified button is checked.
    /// </summary>
    public void SetCheckedProvider(Func<int, bool> provider) => checkedProvider = provider;

    /// <summary>
    /// Gets the function that returns the text of the specified button.
    /// </summary>
    public Func<int, string> GetTextProvider() => textProvider;

    /// <summary>
    /// Sets the function that returns the text of the specified button.
    /// </summary>
    public void SetTextProvider(Func<int, string> provider) => textProvider = provider;

    /// <summary>
    /// Gets the function that returns the label contents of the specified row.
    /// </summary>
    public Func<int, string> GetLabelProvider() => labelProvider;

    /// <summary>
    /// Sets the function that returns the label contents of the specified row.
    /// </summary>
    public void SetLabelProvider(Func<int, string> provider) => labelProvider = provider;

    /// <summary>
    /// Gets the function that returns the tooltip of the specified button.
    /// </summary>
    public Func<int, string> GetTooltipProvider() => tooltipProvider;

    /// <summary>
    /// Sets the function that returns the tooltip of the specified button.
    /// </summary>
    public void SetTooltipProvider(Func<int, string> provider) => tooltipProvider = provider;

    /// <summary>
    /// Gets the action to execute when the specified button has been checked or unchecked.
    /// </summary>
    public Action<int, bool> GetCheckChangedHandler() => checkChangedHandler;

    /// <summary>
    /// Sets the action to execute when the specified button has been checked or unchecked.
    /// </summary>
    public void SetCheckChangedHandler(Action<int, bool> handler) => checkChangedHandler = handler;

    /// <summary>
    /// Gets the function that returns the image of the specified row.
    /// </summary>
    public Func<int, ImageSource> GetImageProvider() => imageProvider;

    /// <summary>
    /// Sets the function that returns the image of the specified row.
    /// </summary>
    public void SetImageProvider(Func<int, ImageSource> provider) => imageProvider = provider;

    /// <summary>
    /// Gets the function that returns the image tooltip of the specified row.
    /// </summary>
    public Func<int, string> GetImageTooltipProvider() => imageTooltipProvider;

    /// <summary>
    /// Sets the function that returns the image tooltip of the specified row.
    /// </summary>
    public void SetImageTooltipProvider(Func<int, string> provider) => imageTooltipProvider = provider;

    /// <summary>
    /// Gets the action to execute when the specified button has been double-clicked.
    /// </summary>
    public Action<int, bool> GetDoubleClickHandler() => doubleClickHandler;

    /// <summary>
    /// Sets the action to execute when the specified button has been double-clicked.
    /// </summary>
    public void SetDoubleClickHandler(Action<int, bool> handler) => doubleClickHandler = handler;

    /// <summary>
    /// Gets if the control displays an image in each row.
    /// </summary>
    public bool GetShowImages() => showImages;

    /// <summary>
    /// Sets if the control displays an image in each row.
    /// </summary>
    public void SetShowImages(bool value) => showImages = value;

    /// <summary>
    /// Gets the width of the row image.
    /// </summary>
    public double GetImageWidth() => imageWidth;

    /// <summary>
    /// Sets the width of the row image.
    /// </summary>
    public void SetImageWidth(double value) => imageWidth = value;

    /// <summary>
    /// Gets the height of the row image.
    /// </summary>
    public double GetImageHeight() => imageHeight;

    /// <summary>
    /// Sets the height of the row image.
    /// </summary>
    public void SetImageHeight(double value) => imageHeight = value;

    /// <summary>
    /// Gets if the control displays radio buttons instead of checkboxes.
    /// </summary>
    public bool GetUseRadioButtons() => useRadioButtons;

    /// <summary>
    /// Sets if the control displays radio buttons instead of checkboxes.
    /// </summary>
    public void SetUseRadioButtons(bool value) => useRadioButtons = value;

    /// <summary>
    /// Gets the number of rows inside the collection.
    /// </summary>
    public int GetTotalRowCount() => totalRowCount;

    /// <summary>
    /// Sets the number of rows inside the collection.
    /// </summary>
    public void SetTotalRowCount(int value)
    {
        totalRowCount = value;
        RefreshScrollInfo();
    }

    /// <summary>
    /// Constructs the grid and its definition.
    /// </summary>
    public void RebuildRows(bool resetOffset)
    {
        /* Don't build the display unless it's been rendered on the screen yet. */
        if (ActualWidth == 0 || ActualHeight == 0)
        {
            return;
        }

        // Columns are image, toggle button and a star-sized label that takes the remaining width.
        ColumnDefinitions.Clear();
        WpfUtil.AddGridColumns(this, GridLength.Auto, GridLength.Auto, new GridLength(1, GridUnitType.Star));
        Children.Clear();
        RowDefinitions.Clear();

        /* Only reset the vertical scroll offset when requested. */
        if (resetOffset)
        {
            offset.Y = 0;
        }

        /* Refresh all the scrollbar info, to ensure the offset and viewport is correctly displayed. */
        ScrollOwner.InvalidateScrollInfo();
        RefreshScrollInfo();

        /* Construct the collection of the current viewport set. */
        for (int i = 0; i <= visibleRowCount - 1; i++)
        {
            // Every row is fixed at 20 units, the same constant used to compute the visible row
            // count, so both must change together.
            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(20), MaxHeight = 20, MinHeight = 20 });

            /* Show the images. */
            if (GetShowImages())
            {
                Image image = ControlFactory.CreateImage(null, GetImageWidth(), GetImageHeight(), new Thickness(1), HorizontalAlignment.Left, VerticalAlignment.Top, null);
                WpfUtil.AddToGrid(image, this, 0, RowDefinitions.Count - 1, 1, 1);
            }

            /* Show the checkboxes/radio buttons. */
            if (!GetUseRadioButtons())
            {
                DragCheckBox toggleButton = ControlFactory.CreateCheckBox(null, null, new Thickness(3, 0, 0, 0), null, HorizontalAlignment.Left, VerticalAlignment.Top, null, null);
                /* Always set the height of the button. */
                toggleButton.Height = 20;
                toggleButton.MouseDoubleClick += ToggleButton_MouseDoubleClick;
                WpfUtil.AddToGrid(toggleButton, this, 1, RowDefinitions.Count - 1, 1, 1);
            }
            else
            {
                RadioButton toggleButton = ControlFactory.CreateRadioButton(null, new Thickness(3, 0, 0, 0), HorizontalAlignment.Left, VerticalAlignment.Top, null);
                /* Always set the height of the button. */
                toggleButton.Height = 20;
                toggleButton.MouseDoubleClick += ToggleButton_MouseDoubleClick;
                WpfUtil.AddToGrid(toggleButton, this, 1, RowDefinitions.Count - 1, 1, 1);
            }

            Label contentLabel = new Label() { Height = 20, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, VerticalContentAlignment = VerticalAlignment.Center, Padding = new Thickness(0), Margin = new Thickness(20, 0, 0, 0) };
            WpfUtil.AddToGrid(contentLabel, this, 2, RowDefinitions.Count - 1, 1, 1);
        }

        /* Update the control's toggle buttons and labels with the correct information based on the current viewport. */
        UpdateRowValues();
    }

    /// <summary>
    /// Refreshes the grid's current collection.
    /// </summary>
    public void UpdateRowValues()
    {
        for (int i = 0; i <= visibleRowCount - 1; i++)
        {
            ToggleButton toggleButton;

            if (!GetUseRadioButtons())
            {
                toggleButton = Children.OfType<DragCheckBox>().Single(x => Grid.GetRow(x) == i);
            }
            else
            {
                toggleButton = Children.OfType<RadioButton>().Single(x => Grid.GetRow(x) == i);
            }

            // Maps a grid row to a data row; with firstVisibleRow 30, grid row 2 shows data row
            // 32.
            int rowIndex = i + firstVisibleRow;

            /* Clear old data. */
            toggleButton.Content = string.Empty;
            // The Tag is cleared first so events fired while values are being set see no row index
            // and are ignored by the handlers.
            toggleButton.Tag = null;
            toggleButton.ToolTip = null;

            /* Set the text of the button. */
            string text = string.Empty;
            if (GetTextProvider() != null)
            {
                text = GetTextProvider()(rowIndex);
                toggleButton.Content = StringUtil.AbbreviateMultilineTextWithEllipsis(text);
            }

            /* Set the tooltip of the button. */
            if (GetTooltipProvider() != null)
            {
                string toolTip = GetTooltipProvider()(rowIndex);
                // A null tooltip falls back to the first lines of the text; an empty string
                // suppresses the tooltip.
                if (toolTip == null && !string.IsNullOrEmpty(text))
                {
                    toolTip = WpfHelpers.AbbreviateFirstLines(text);
                }
                if (!string.IsNullOrEmpty(toolTip))
                {
                    toggleButton.ToolTip = toolTip;
                }
            }

            /* Set the checked event and its state of the checkbox. */
            if (GetCheckedProvider() != null)
            {
                // Handlers are detached while IsChecked is assigned so setting the stored state
                // does not report back as a user change.
                toggleButton.Checked -= ToggleButton_Checked;
                // Radio buttons get no Unchecked handler, so only the newly selected row of a
                // radio group is reported.
                if (toggleButton is DragCheckBox)
                {
                    toggleButton.Unchecked -= ToggleButton_Checked;
                }
                toggleButton.IsChecked = GetCheckedProvider()(rowIndex);
                toggleButton.Checked += ToggleButton_Checked;
                if (toggleButton is DragCheckBox)
                {
                    toggleButton.Unchecked += ToggleButton_Checked;
                }
            }

            /* Set the text of the label. */
            Label contentLabel = Children.OfType<Label>().Single(x => Grid.GetRow(x) == i);
            if (GetLabelProvider() != null)
            {
                contentLabel.Content = GetLabelProvider()(rowIndex);
            }

            /* Set the image of the icon (if applicable). */
            if (GetShowImages() && GetImageProvider() != null)
            {
                Image image = Children.OfType<Image>().Single(x => Grid.GetRow(x) == i);
                image.Source = GetImageProvider()(rowIndex);

                /* Set the image's tooltip after the image has been set. */
                if (GetImageTooltipProvider() != null)
                {
                    image.ToolTip = GetImageTooltipProvider()(rowIndex);
                }
            }

            /* Save the row position that the button is positioned. */
            toggleButton.Tag = rowIndex;
        }
    }

    /// <summary>
    /// Handles the 'double-clicked' event of a toggle button.
    /// </summary>
    private void ToggleButton_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        ToggleButton toggleButton = (ToggleButton)sender;

        if (toggleButton.Tag == null)
        {
            return;
        }

        var index = (int)toggleButton.Tag;
        // IsChecked.Value throws if the button is in the indeterminate state.
        GetDoubleClickHandler()?.Invoke(index, toggleButton.IsChecked.Value);
    }

    /// <summary>
    /// Handles the 'checked' event of a toggle button.
    /// </summary>
    private void ToggleButton_Checked(object sender, RoutedEventArgs e)
    {
        ToggleButton toggleButton = (ToggleButton)sender;

        if (toggleButton.Tag == null)
        {
            return;
        }

        var index = (int)toggleButton.Tag;
        GetCheckChangedHandler()?.Invoke(index, toggleButton.IsChecked.Value);
    }

    /// <summary>
    /// Sets focus to the first button.
    /// </summary>
    public void FocusFirstRow()
    {
        UIElement firstElement;

        if (!GetUseRadioButtons())
        {
            firstElement = Children.OfType<DragCheckBox>().FirstOrDefault();
        }
        else
        {
            firstElement = Children.OfType<RadioButton>().FirstOrDefault();
        }

        if (firstElement == null)
        {
            return;
        }

        firstElement.Focus();
    }

    #endregion

    #region Scrollbar Info

    /// <summary>
    /// Gets or sets if the control can scroll vertically.
    /// </summary>
    public bool CanVerticallyScroll
    {
        get => canVerticallyScroll;
        set => canVerticallyScroll = value;
    }

    /// <summary>
    /// Gets or sets if the control can scroll horizontally.
    /// </summary>
    public bool CanHorizontallyScroll
    {
        get => canHorizontallyScroll;
        set => canHorizontallyScroll = value;
    }

    /// <summary>
    /// Gets the width of the control that it is capable of scrolling.
    /// </summary>
    public double ExtentWidth
    {
        get => extent.Width;
    }

    /// <summary>
    /// Gets the height of the control that it is capable of scrolling.
    /// </summary>
    public double ExtentHeight
    {
        get => extent.Height;
    }

    /// <summary>
    /// Gets the width of the control's viewable area.
    /// </summary>
    public double ViewportWidth
    {
        get => viewport.Width;
    }

    /// <summary>
    /// Gets the height of the control's viewable area.
    /// </summary>
    public double ViewportHeight
    {
        get => viewport.Height;
    }

    /// <summary>
    /// Gets the horizontal offset of the control.
    /// </summary>
    public double HorizontalOffset
    {
        get => offset.X;
    }

    /// <summary>
    /// Gets the vertical offset of the control.
    /// </summary>
    public double VerticalOffset
    {
        get => offset.Y;
    }

    /// <summary>
    /// Returns the given rectangle unchanged.
    /// </summary>
    public Rect MakeVisible(Visual visual, Rect rectangle)
    {
        return rectangle;
    }

    /// <summary>
    /// Gets or sets the parent scroll viewer of the control.
    /// </summary>
    public ScrollViewer ScrollOwner
    {
        get => scrollOwner;
        // The handler moves from the previous viewer to the new one; null unhooks it.
        set
        {
            if (scrollOwner != null) { scrollOwner.ScrollChanged -= ScrollOwner_ScrollChanged; }
            scrollOwner = value;
            if (scrollOwner != null) { scrollOwner.ScrollChanged += ScrollOwner_ScrollChanged; }
        }
    }

    /// <summary>
    /// Sets the horizontal offset of the control.
    /// </summary>
    public void SetHorizontalOffset(double value)
    {
        /* The horizontal offset isn't used. A vertical scrollbar is used instead. */
    }

    /// <summary>
    /// Sets the vertical offset of the control.
    /// </summary>
    public void SetVerticalOffset(double value)
    {
        if (offset.Y != value)
        {
            // Offsets are in rows, not pixels; if everything fits in the viewport the offset is
            // forced to 0.
            if (value < 0 || viewport.Height >= extent.Height)
            {
                value = 0;
            }
            else if (value + viewport.Height > extent.Height)
            {
                // With 100 rows and 12 visible, the largest offset is 88, so the last page is
                // always full.
                value = extent.Height - viewport.Height;
            }
            offset.Y = value;
        }

        // Even an unchanged offset refreshes the rows, so callers may use this to repaint.
        scrollOwner.InvalidateScrollInfo();
        InvalidateArrange();
        RefreshScrollInfo();
        UpdateRowValues();
    }

    /// <summary>
    /// Scrolls down the line.
    /// </summary>
    public void LineDown()
    {
        SetVerticalOffset(VerticalOffset + 1);
    }

    /// <summary>
    /// Scrolls up the line.
    /// </summary>
    public void LineUp()
    {
        SetVerticalOffset(VerticalOffset - 1);
    }

    /// <summary>
    /// Scrolls left the line.
    /// </summary>
    public void LineLeft()
    {
    }

    /// <summary>
    /// Scrolls right the line.
    /// </summary>
    public void LineRight()
    {
    }

    /// <summary>
    /// Scrolls down the mouse wheel.
    /// </summary>
    public void MouseWheelDown()
    {
        SetVerticalOffset(VerticalOffset + 1);
    }

    /// <summary>
    /// Scrolls up the mouse wheel.
    /// </summary>
    public void MouseWheelUp()
    {
        SetVerticalOffset(VerticalOffset - 1);
    }

    /// <summary>
    /// Scrolls left the mouse wheel.
    /// </summary>
    public void MouseWheelLeft()
    {
        SetHorizontalOffset(HorizontalOffset - 1);
    }

    /// <summary>
    /// Scrolls right the mouse wheel.
    /// </summary>
    public void MouseWheelRight()
    {
        SetHorizontalOffset(HorizontalOffset + 1);
    }

    /// <summary>
    /// Sets the control to a new vertical offset.
    /// </summary>
    public void PageDown()
    {
        // The viewport height is a row count, so paging moves by one screen of rows.
        SetVerticalOffset(VerticalOffset + ViewportHeight);
    }

    /// <summary>
    /// Sets the control to a new vertical offset.
    /// </summary>
    public void PageUp()
    {
        SetVerticalOffset(VerticalOffset - ViewportHeight);
    }

    /// <summary>
    /// Sets the control to a new horizontal offset.
    /// </summary>
    public void PageLeft()
    {
        SetHorizontalOffset(HorizontalOffset - ViewportWidth);
    }

    /// <summary>
    /// Sets the control to a new horizontal offset.
    /// </summary>
    public void PageRight()
    {
        SetHorizontalOffset(HorizontalOffset + ViewportWidth);
    }

    /// <summary>
    /// Refreshes the scrollbar information.
    /// </summary>
    private void RefreshScrollInfo()
    {
        UpdateExtent();
        UpdateViewport();
    }

    /// <summary>
    /// Refreshes the size of the control.
    /// </summary>
    private void UpdateExtent()
    {
        // Extent and viewport widths are 0 because only vertical scrolling is supported; heights
        // are row counts.
        extent = new Size(0, GetTotalRowCount());
    }

    /// <summary>
    /// Refreshes the size of the viewer.
    /// </summary>
    private void UpdateViewport()
    {
        // With a 250-unit tall viewer, floor(250 / 20) gives 12 rows; a partly visible row is not
        // built.
        visibleRowCount = (int)Math.Floor(ScrollOwner.ActualHeight / 20);

        if (visibleRowCount > GetTotalRowCount())
        {
            visibleRowCount = GetTotalRowCount();
        }

        firstVisibleRow = (int)VerticalOffset;

        // Keeps the window inside the data; with 100 rows, 12 visible and offset 95, the first row
        // becomes 88.
        if ((firstVisibleRow + visibleRowCount) > GetTotalRowCount())
        {
            firstVisibleRow = GetTotalRowCount() - visibleRowCount;
        }

        viewport = new Size(0, visibleRowCount);
    }

    /// <summary>
    /// Handles the scroll changed event.
    /// </summary>
    private void ScrollOwner_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        UpdateRowValues();
    }

    #endregion
}
