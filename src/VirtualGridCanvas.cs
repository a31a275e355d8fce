/*
 * Draws a virtualized grid of rows and columns directly onto a WPF canvas, painting only the rows
 * and columns inside the current viewport, and serves as its own IScrollInfo so a host
 * ScrollViewer drives the pixel offsets kept here. Layout passes and scroll calls run
 * RecalculateExtent and RecalculateVisibleScrollRange, which fill the first and last visible row
 * and column indices that OnRender, hit testing and keyboard paging all read. Selection is a
 * current index plus a set of selected item objects, changed by mouse, keyboard, type-ahead and
 * the item-editing methods. Cell text is read from each list item through a property getter keyed
 * by the column's binding path, while owner-supplied callbacks provide images, tooltips, click
 * handling and row vetoes. Setters that change geometry call RecalculateScrolling; the plain
 * setters only store a value that the next render picks up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using App.Controls;
using Morph.CSContracts.Util;

internal sealed class VirtualGridCanvas
    : Canvas, IScrollInfo
{
    /// <summary>
    /// Shared by every instance and read by GetText as a number of characters allowed per 1000
    /// units of available width, so a single value caps the text length formatted for any cell or
    /// header.
    /// </summary>
    private static int maxTextLength;
    /// <summary>
    /// Line height measured once for Arial at size 12 and used to centre header and cell text
    /// vertically, whatever font the instance itself is set to.
    /// </summary>
    public static double TextHeight;

    /// <summary>
    /// Parsed on first use only. OnRender clones it before setting a Transform, so this shared
    /// parsed geometry is never moved. It is drawn in a header whose sort direction is Ascending.
    /// </summary>
    public Lazy<Geometry> AscendingIcon = new Lazy<Geometry>(() => Geometry.Parse("M 14.2001953125 5.3994140625 C 13.1240932912686 4.33584000255061 11.3950382613812 4.33546752138014 10.314453125 5.3994140625 L 0.273437500000001 15.2998046875 C -0.780192099999985 16.3383502000305 -0.753470599999987 18.0453767846652 0.3193359375 19.06640625 C 1.354694987996 20.0243994251766 3.00731667230941 20.0459318108501 4.0625 19.107421875 L 12.25 11.046875 L 12.25 37.09765625 C 12.25 38.3752145376404 13.0791015625 39.6591796875 14.6123046875 39.6591796875 C 16.0009765624999 39.6591796874999 17.28125 38.3095703125 17.28125 37.08984375 L 17.28125 11.0400390625 L 25.5615234375 19.1005859375 C 26.5845636937939 20.0797055360401 28.2584293654306 20.0797055360401 29.2978515625 19.107421875 C 30.4151819842098 18.0747043991407 30.5013482127637 16.1440854839116 29.5087890625 15.111328125 Z"));
    /// <summary>
    /// Same lazy parse as the ascending geometry, drawn when a column's sort direction is
    /// Descending.
    /// </summary>
    public Lazy<Geometry> DescendingIcon = new Lazy<Geometry>(() => Geometry.Parse("M 12.25 9.5712890625 L 12.25 34.103515625 L 4.0625 25.8955078125 C 3.01720488336398 24.8695358963241 1.35434333329155 24.8393182617721 0.3193359375 25.7851562500001 C -0.75105958432751 26.8216845105674 -0.65617986528666 28.6120596866358 0.285768347579857 29.592713495582 L 10.3134765625 39.9608154296999 C 11.3743421891223 41.0067373603886 13.1257518847138 41.0110117777608 14.2001953125 39.9608154297 L 24.241210937499 30.0603027348345 C 25.2986467595607 29.0279844420003 25.2374257394298 27.3485986971295 24.1103515625 26.349609375 C 23.0855201477058 25.4846945778737 21.4430451339769 25.5227681589513 20.431640625 26.4013671875003 L 12.25 34.4619140625 L 12.25 8.310546875 C 12.25 7.0330376992595 11.420898437607 5.75 9.8876953125 5.75 C 8.49902343735001 5.75 7.21875 7.0996093750001 7.21875 8.3173828125 L 7.21875 34.3681640625 L -0.9619140625 26.3076171875 C -1.98813584756536 25.3503147624796 -3.61926645463473 25.3283688370386 -4.66796875 26.2216796875 C -5.68425006402729 27.0908369916232 -5.43036397988669 28.8338797957446 -4.44921125718349 29.772726883197 L 8.8681640625 42.8607177734999 C 9.93699441719684 43.9638086887673 11.5952806026879 43.9665110967792 12.6318359375 42.8 Z"));

    /// <summary>
    /// One element per row; row numbers everywhere in this class are indices into this list. Null
    /// is allowed and counts as zero rows.
    /// </summary>
    private IList itemsSource;
    private ItemListBox owner;

    /// <summary>
    /// Space between the left edge of column 0 and its first image.
    /// </summary>
    private double cellPadding = 2;
    /// <summary>
    /// Extra space after the image strip, before the text of column 0 begins.
    /// </summary>
    private double imageGap = 5;
    /// <summary>
    /// Left inset of text in every cell and header; ComputeColumnWidth doubles it as horizontal
    /// padding.
    /// </summary>
    private double textOffset = 2;
    /// <summary>
    /// InitializeTheme turns this into fontFace, which drawing uses; ComputeColumnWidth and the
    /// tooltip width checks pass this name directly instead.
    /// </summary>
    private string fontFamilyName = "Arial";
    private int fontSize = 12;

    /// <summary>
    /// Column order is left-to-right display order, and the sum of the widths is the scrollable
    /// width.
    /// </summary>
    private ColumnList columns = new ColumnList();
    /// <summary>
    /// Scroll position in content pixels. ScrollToOffset keeps Y on a whole multiple of rowHeight.
    /// </summary>
    private Point scrollOffset = new Point(0, 0);
    /// <summary>
    /// Total content size: summed column widths by item count times row height plus the visible
    /// header height.
    /// </summary>
    private Size extentSize = new Size(0, 0);
    /// <summary>
    /// Set from the MeasureOverride constraint and reported as the viewport size.
    /// </summary>
    private Size viewSize = new Size(0, 0);

    private double rowHeight;
    /// <summary>
    /// When set, replaces rowHeight - 1 as the maximum height of formatted cell text.
    /// </summary>
    private double? clipHeight;

    /// <summary>
    /// Rows that fit completely below the header, computed with Math.Floor; paging moves by this
    /// many rows.
    /// </summary>
    private int visibleRowCount;
    private int visibleColumnCount;
    /// <summary>
    /// Inclusive row range to draw. lastRowIndex adds one row beyond the full rows to cover a
    /// partly shown one. Both become -1 when the list is empty.
    /// </summary>
    private int firstRowIndex;
    private int lastRowIndex;
    /// <summary>
    /// Inclusive column range to draw; past the end of the columns it resolves to the last column.
    /// </summary>
    private int firstColumnIndex;
    private int lastColumnIndex;

    /// <summary>
    /// Number of image slots drawn at the start of column 0. Zero disables images, image hit
    /// testing and their width reservation.
    /// </summary>
    private int imageCount;
    /// <summary>
    /// Height of each image and the step between slots, which advance by imageSize + 1.
    /// </summary>
    private int imageSize = 16;
    /// <summary>
    /// Besides drawing header separators, this enables column resizing by dragging, since
    /// OnMouseDown and OnMouseMove check it.
    /// </summary>
    private bool showColumnLines;

    /// <summary>
    /// -1 while no resize drag is active. Otherwise the column being dragged, with the pointer X
    /// and the column width captured at mouse down.
    /// </summary>
    private int resizeColumnIndex = -1;
    private double resizeStartWidth;
    private double resizeStartX;

    /// <summary>
    /// Per-row property names read to get images when no imageProvider is set. Rendering uses them
    /// only when their count equals imageCount.
    /// </summary>
    private string[] imageKeys;
    /// <summary>
    /// Given a row index, returns that row's images. Takes priority over imageKeys.
    /// </summary>
    private Func<int, ImageSource[]> imageProvider;
    /// <summary>
    /// Given a row and an image index, returns tooltip text for that image.
    /// </summary>
    private Func<int, int, string> toolTipProvider;
    /// <summary>
    /// Invoked on left release over an image slot with the row and image index; rowClicked is not
    /// called then.
    /// </summary>
    private Action<int, int> cellClicked;
    private Action<int> rowClicked;
    /// <summary>
    /// Invoked with the current row after a left double-click on a row.
    /// </summary>
    private Action<int> rowActivated;
    private Func<int, bool> rowHasDivider;
    /// <summary>
    /// Veto checked by TrySelectRow before the current index moves. It is also asked about -1 when
    /// the selection is being cleared.
    /// </summary>
    private Func<int, bool> canSelectRow;
    /// <summary>
    /// Invoked after the selection changes through selection, item and search methods.
    /// </summary>
    private Action selectionChanged;
    private ContextMenu contextMenu;
    /// <summary>
    /// Shown centred when the list is null or empty. Empty text shows nothing.
    /// </summary>
    private string emptyMessage = "No Rows";

    /// <summary>
    /// Null until SetItemType; then used for all property reads and handed to the sort comparer.
    /// </summary>
    private FastPropertyGetter propertyGetter;

    /// <summary>
    /// Returned only while showHeader is true; with the header hidden, every layout and hit-test
    /// calculation uses 0.
    /// </summary>
    private double headerHeight;
    private bool showHeader = true;

    /// <summary>
    /// Current row, -1 for none. It drives the focus rectangle, keyboard navigation and the item
    /// returned by GetSelectedItem.
    /// </summary>
    private int selectedIndex = -1;
    /// <summary>
    /// Start of the Shift-click range; plain selection moves it to the clicked row.
    /// </summary>
    private int anchorIndex;
    /// <summary>
    /// Holds item objects, not indices, so membership survives sorting and inserts. Equal items in
    /// the list are all drawn as selected.
    /// </summary>
    private HashSet<object> selectedItems = new HashSet<object>();
    private bool allowMultiSelect;
    /// <summary>
    /// Compared with ItemTemplateInfo.HoverSelect to select the row under the pointer on mouse move
    /// and wheel.
    /// </summary>
    private ItemTemplateInfo selectionMode;
    /// <summary>
    /// Passed as clampToVisible, so hits outside the visible rows snap to the nearest visible row
    /// instead of clearing the selection.
    /// </summary>
    private bool extendOnClick;
    /// <summary>
    /// Gates the dashed focus rectangle around the current row.
    /// </summary>
    private bool focusRowEnabled = true;
    private bool sortOnHeaderClick;
    /// <summary>
    /// Set by a double-click on a column edge so the next left release does not also sort that
    /// column.
    /// </summary>
    private bool suppressHeaderClick;
    /// <summary>
    /// Property used for type-ahead matching. Empty turns type-ahead off.
    /// </summary>
    private string searchProperty = string.Empty;

    private Color backgroundColor;
    private Color textColor;
    private Color focusedRowColor;
    private Color selectedTextColor;
    private Color inactiveSelectionColor;
    private Color rowLineColor;
    private Color headerBackgroundColor;
    private Color headerTextColor;
    private Color columnLineColor;

    /// <summary>
    /// Frozen brushes and pens rebuilt by the colour setters and read only by OnRender and text
    /// measurement.
    /// </summary>
    private Brush backBrush;
    private Brush foreBrush;
    private Brush focusedRowBrush;
    private Brush selectedForeBrush;
    private Brush inactiveSelectionBrush;
    private Brush rowLineBrush;
    private Brush columnHeaderBackBrush;
    private Brush columnHeaderForeBrush;
    private Brush columnLineBrush;
    /// <summary>
    /// Created lazily from a resource by GetFocusDashPen.
    /// </summary>
    private Pen focusRectPen;
    private Pen rowSeparatorPen;
    private Pen columnLinePen;
    private Brush sortArrowBrush;
    private Typeface fontFace;

    /// <summary>
    /// A single tooltip follows the mouse and is reopened with new content as the hovered cell
    /// changes.
    /// </summary>
    private ToolTip toolTip = new ToolTip { Placement = PlacementMode.Mouse };
    /// <summary>
    /// Last row, column and image hit by ShowToolTip. The tooltip is rebuilt only when one of them
    /// changes, and -1 marks "none".
    /// </summary>
    private int lastToolTipRow = -1;
    private int lastToolTipColumn = -1;
    private int lastToolTipImage = -1;

    /// <summary>
    /// Computes the shared text limits once per process, before any instance exists.
    /// </summary>
    static VirtualGridCanvas()
    {
        maxTextLength = 1000;
        SetMaxTextLength(GridCanvas.CountFittingChars("Arial", 12, new SolidColorBrush(Colors.Black)));
        // Both helpers are called with Arial at size 12, matching the instance defaults.
        TextHeight = GridCanvas.GetLineHeight("Arial", 12);
    }

    public VirtualGridCanvas(ItemListBox owner)
    {
        // Focusable so key and text input reach this element. The default focus visual is removed
        // because OnRender draws its own dashed rectangle around the current row.
        Focusable = true;
        FocusVisualStyle = null;

        SnapsToDevicePixels = true;
        UseLayoutRounding = true;
        TextOptions.SetTextRenderingMode(this, TextRenderingMode.Auto);
        TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);
        TextOptions.SetTextHintingMode(this, TextHintingMode.Fixed);

        // Routes typed characters to type-ahead search; see OnTextInputComposition.
        TextCompositionManager.AddTextInputHandler(this, OnTextInputComposition);

        this.owner = owner;
        // With the default font size of 12 this gives 20-pixel rows. Headers start at the same
        // height, and neither is recomputed when the font size changes later.
        rowHeight = GetFontSize() + 8;
        headerHeight = rowHeight;

        // FindResource throws when a key is missing, so every theme resource must resolve at
        // construction time.
        InitializeTheme();

        // Loaded hooks the ScrollOwner's ScrollChanged event; Unloaded closes the tooltip.
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    public double GetCellPadding()
    {
        return cellPadding;
    }

    public void SetCellPadding(double value)
    {
        cellPadding = value;
    }

    public double GetImageGap()
    {
        return imageGap;
    }

    public void SetImageGap(double value)
    {
        imageGap = value;
    }

    public double GetTextOffset()
    {
        return textOffset;
    }

    public void SetTextOffset(double value)
    {
        textOffset = value;
    }

    public string GetFontFamily()
    {
        return fontFamilyName;
    }

    public void SetFontFamily(string value)
    {
        fontFamilyName = value;
    }

    public int GetFontSize()
    {
        return fontSize;
    }

    /// <summary>
    /// Only stores the value; rowHeight, headerHeight and fontFace keep what they were given at
    /// construction.
    /// </summary>
    public void SetFontSize(int value)
    {
        fontSize = value;
    }

    public int GetImageCount()
    {
        return imageCount;
    }

    /// <summary>
    /// Not followed by a layout or redraw call, so a change appears on the next render.
    /// </summary>
    public void SetImageCount(int value)
    {
        imageCount = value;
    }

    public int GetImageSize()
    {
        return imageSize;
    }

    public void SetImageSize(int value)
    {
        imageSize = value;
    }

    public bool GetShowColumnLines()
    {
        return showColumnLines;
    }

    public void SetShowColumnLines(bool value)
    {
        showColumnLines = value;
    }

    public string[] GetImageKeys()
    {
        return imageKeys;
    }

    /// <summary>
    /// The array is kept by reference, so later edits to it by the caller are seen here.
    /// </summary>
    public void SetImageKeys(string[] value)
    {
        imageKeys = value;
    }

    public Func<int, ImageSource[]> GetImageProvider()
    {
        return imageProvider;
    }

    public void SetImageProvider(Func<int, ImageSource[]> value)
    {
        imageProvider = value;
    }

    public Func<int, int, string> GetTooltipProvider()
    {
        return toolTipProvider;
    }

    public void SetTooltipProvider(Func<int, int, string> value)
    {
        toolTipProvider = value;
    }

    public Action<int, int> GetCellClicked()
    {
        return cellClicked;
    }

    public void SetCellClicked(Action<int, int> value)
    {
        cellClicked = value;
    }

    public Action<int> GetRowClicked()
    {
        return rowClicked;
    }

    public void SetRowClicked(Action<int> value)
    {
        rowClicked = value;
    }

    public Action<int> GetRowActivated()
    {
        return rowActivated;
    }

    public void SetRowActivated(Action<int> value)
    {
        rowActivated = value;
    }

    public Func<int, bool> GetRowHasDivider()
    {
        return rowHasDivider;
    }

    public void SetRowHasDivider(Func<int, bool> value)
    {
        rowHasDivider = value;
    }

    public Func<int, bool> GetCanSelectRow()
    {
        return canSelectRow;
    }

    public void SetCanSelectRow(Func<int, bool> value)
    {
        canSelectRow = value;
    }

    public Action GetSelectionChanged()
    {
        return selectionChanged;
    }

    public void SetSelectionChanged(Action value)
    {
        selectionChanged = value;
    }

    public ContextMenu GetContextMenu()
    {
        return contextMenu;
    }

    public void SetContextMenu(ContextMenu value)
    {
        contextMenu = value;
    }

    public string GetEmptyMessage()
    {
        return emptyMessage;
    }

    public void SetEmptyMessage(string value)
    {
        emptyMessage = value;
    }

    /// <summary>
    /// ScrollOwner must already be assigned by the hosting ScrollViewer, or this dereference
    /// throws.
    /// </summary>
    void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Removing before adding keeps exactly one subscription when the element is loaded again
        // after being unloaded.
        ScrollOwner.ScrollChanged -= OnScrollChanged;
        ScrollOwner.ScrollChanged += OnScrollChanged;
    }

    /// <summary>
    /// Closes any open tooltip so it does not stay up after the grid leaves the tree.
    /// </summary>
    void OnUnloaded(object sender, RoutedEventArgs e)
    {
        HideTooltip();
    }

    /// <summary>
    /// Build the getter for the item type before rows are shown; until then every read falls back
    /// to reflection.
    /// </summary>
    public void SetItemType(Type t)
    {
        propertyGetter = new FastPropertyGetter(t);
    }

    public object GetRowPropertyValue(int row, string columnName)
    {
        return GetPropertyValue(itemsSource[row], columnName);
    }

    /// <summary>
    /// Resolves a value through the fast getter when one exists and by reflection otherwise. A null
    /// or empty column name returns the item itself, so such a column shows the item's ToString().
    /// </summary>
    public object GetPropertyValue(object obj, string columnName)
    {
        if (!string.IsNullOrEmpty(columnName))
        {
            if (this.propertyGetter != null)
            {
                return propertyGetter.Get(obj, columnName);
            }
            return ReflectionUtil.GetPropertyValue(obj, columnName);
        }
        return obj;
    }

    public void RedrawVisual()
    {
        this.InvalidateVisual();
    }

    /// <summary>
    /// The invalidations only queue layout passes. RecalculateScrolling updates the extent and
    /// visible range at once, so code running before the next layout already sees current counts.
    /// </summary>
    public void RefreshLayout(bool redraw)
    {
        this.InvalidateArrange();
        this.InvalidateMeasure();
        ScrollOwner.InvalidateScrollInfo();
        RecalculateScrolling();

        if (redraw)
        {
            RedrawVisual();
        }
    }

    /// <summary>
    /// Resets the list, selection, optionally the columns, and any resize drag.
    /// </summary>
    public void ClearItems(bool clearColumns)
    {
        // SetItemsSource also clears the selection and refreshes layout, but only when the list
        // changes; the clears below also cover a list that was already null.
        SetItemsSource(null);
        SetSelectedIndex(-1);
        GetSelectedItems().Clear();
        if (clearColumns)
        {
            columns.Clear();
        }
        resizeColumnIndex = -1;
    }

    /// <summary>
    /// Only clears the arrows and sort state. The list order stays as it is, and no redraw is
    /// requested.
    /// </summary>
    public void ClearSortIndicators()
    {
        foreach (ColumnDefinition column in columns)
        {
            column.SetSortDirection(null);
        }
    }

    public ColumnList GetColumns()
    {
        return columns;
    }

    /// <summary>
    /// Keeps the caller's list by reference; later additions to it are picked up only after another
    /// RecalculateScrolling.
    /// </summary>
    public void SetColumns(ColumnList value)
    {
        columns = value;
        RecalculateScrolling();
    }

    public double GetRowHeight()
    {
        return rowHeight;
    }

    public void SetRowHeight(double value)
    {
        rowHeight = value;
        RecalculateScrolling();
    }

    public double? GetClipHeight()
    {
        return clipHeight;
    }

    public void SetClipHeight(double? value)
    {
        clipHeight = value;
        RecalculateScrolling();
    }

    public IList GetItemsSource()
    {
        return itemsSource;
    }

    /// <summary>
    /// Swaps the row list, drops the selection, resets the Shift anchor and relays out.
    /// </summary>
    public void SetItemsSource(IList list)
    {
        // Assigning the same list again returns here, so a list changed in place needs
        // RefreshLayout to be shown.
        if (itemsSource == list)
        {
            return;
        }
        itemsSource = list;
        GetSelectedItems().Clear();
        SetSelectedIndex(-1);
        anchorIndex = 0;
        RefreshLayout(true);
    }

    public int GetItemCount()
    {
        if (itemsSource == null)
            return 0;

        return itemsSource.Count;
    }

    /// <summary>
    /// Clamps each axis only when it differs from the current offset, then relays out and redraws
    /// once if either axis moved.
    /// </summary>
    public void ScrollToOffset(double x, double y)
    {
        bool changed = false;
        if (scrollOffset.X != x)
        {
            changed = true;
            // Negative offsets, or content that fits entirely in the view, pin to 0. Scrolling
            // past the end pins to extent minus view, so the last content touches the far edge.
            if (x < 0 || viewSize.Width >= extentSize.Width)
            {
                x = 0;
            }
            else if (x + viewSize.Width >= extentSize.Width)
            {
                // Example: extent 900 and view 300 with x = 700 gives 600.
                x = extentSize.Width - viewSize.Width;
            }
            scrollOffset.X = x;
        }
        if (scrollOffset.Y != y)
        {
            changed = true;
            if (y < 0 || viewSize.Height >= extentSize.Height)
            {
                y = 0;
            }
            else if (y + viewSize.Height >= extentSize.Height)
            {
                y = extentSize.Height - viewSize.Height;
            }
            // Rounds up to a whole row so the top row is never cut. With rowHeight 20, y = 45
            // gives Math.Ceiling(2.25) = 3 and an offset of 60.
            scrollOffset.Y = rowHeight * Math.Ceiling(y / rowHeight);
        }
        // Arrange, the visible range and the picture all depend on the offset, so all three
        // refresh together.
        if (changed)
        {
            this.InvalidateArrange();
            RecalculateScrolling();
            this.InvalidateVisual();
        }
    }

    #region Logic
    /// <summary>
    /// Refreshes the content size and then the visible index ranges from the current offsets and
    /// viewport.
    /// </summary>
    private void RecalculateScrolling()
    {
        RecalculateExtent();
        RecalculateVisibleScrollRange();
    }

    /// <summary>
    /// Without columns the height is 0 even when rows exist, so nothing scrolls vertically.
    /// </summary>
    private void RecalculateExtent()
    {
        // Example: 50 items at 20 pixels plus a 20-pixel header give a height of 1020.
        double newHeight = columns.Count > 0 ? GetItemCount() * GetRowHeight() + GetVisibleHeaderHeight() : 0;
        // The sum of all column widths becomes the scrollable width.
        double newWidth = ComputeTotalColumnWidth();

        // Negative heights or widths from negative row heights or column widths are clamped to 0.
        if (newHeight < 0)
        {
            newHeight = 0;
        }
        if (newWidth < 0)
        {
            newWidth = 0;
        }

        extentSize = new Size(newWidth, newHeight);
    }

    /// <summary>
    /// Turns the viewport and offsets into the inclusive row and column index ranges read by
    /// drawing and hit testing.
    /// </summary>
    private void RecalculateVisibleScrollRange()
    {
        // Example: a viewport of 230, header 20 and rows of 20 give Math.Floor(10.5) = 10 full
        // rows.
        visibleRowCount = (int)Math.Floor((ViewportHeight - GetVisibleHeaderHeight()) / GetRowHeight());

        // Offsets are whole rows after ScrollToOffset, so offset 60 with rows of 20 makes row 3
        // the first.
        firstRowIndex = (int)Math.Floor(VerticalOffset / GetRowHeight());
        // Continuing the example, the last row is 13, so 11 rows are drawn with the last possibly
        // cut off at the bottom.
        lastRowIndex = firstRowIndex + visibleRowCount;

        // Clamping to the last item makes both indices -1 for an empty list, which OnRender avoids
        // by returning before the row loop.
        if (firstRowIndex > GetItemCount() - 1)
        {
            firstRowIndex = GetItemCount() - 1;
        }
        if (lastRowIndex > GetItemCount() - 1)
        {
            lastRowIndex = GetItemCount() - 1;
        }

        // Passing true maps a negative offset to column 0 and a position past the last column to
        // the last column, so both ends are valid indices while columns exist.
        firstColumnIndex = GetColumnIndexAtOffset(HorizontalOffset, true);
        lastColumnIndex = GetColumnIndexAtOffset(HorizontalOffset + ViewportWidth, true);
        visibleColumnCount = lastColumnIndex - firstColumnIndex + 1;
    }
    #endregion

    #region Draw
    /// <summary>
    /// Selected rows change colour and the focus rectangle shows only while keyboard focus is
    /// within, so a focus change must repaint.
    /// </summary>
    protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
    {
        InvalidateVisual();

        base.OnIsKeyboardFocusWithinChanged(e);
    }

    /// <summary>
    /// Paints in viewport coordinates: background, the pinned header, then only the visible rows
    /// and columns, each shifted left by the horizontal offset.
    /// </summary>
    protected override void OnRender(DrawingContext dc)
    {
        // Nothing is drawn in the designer.
        if (WpfUtil.IsDesignMode())
        {
            return;
        }

        // An unconstrained measure gives an infinite viewport, which cannot be filled or
        // virtualized, so drawing stops.
        if ((ViewportWidth == double.PositiveInfinity) || (ViewportHeight == double.PositiveInfinity))
        {
            return;
        }

        // Covers the entire viewport first, so space below the last row and right of the last
        // column shows the background colour.
        dc.DrawRectangle(backBrush, null, new Rect(0, 0, ViewportWidth, ViewportHeight));

        if (CollectionUtil.IsListNullOrEmpty(columns))
        {
            return;
        }

        // Left edge of the first visible column in viewport space. Example: widths 100, 150, 80
        // with offset 120 give first column 1 at 100 - 120 = -20, partly off the left edge.
        double columnLeft = ComputeColumnOffset(firstColumnIndex) - HorizontalOffset;

        double x = columnLeft;

        #region Render ColumnHeaders

        // The header is drawn at y = 0 whatever the vertical offset, so it stays pinned while rows
        // scroll.
        if (showHeader)
        {
            Rect rcColumnHeaders = GetHeaderBounds();
            dc.DrawRectangle(columnHeaderBackBrush, null, rcColumnHeaders);

            for (int i = firstColumnIndex; i <= lastColumnIndex; i++)
            {
                // Default gap kept between header text and the right edge; widened below when a
                // sort arrow takes that space.
                double textPadding = 4;

                ColumnDefinition info = columns[i];
                Geometry geo = null;

                if (info.GetSortDirection() == ListSortDirection.Ascending)
                {
                    // A clone is needed because its Transform is set below and the lazy value is
                    // shared by every draw.
                    geo = AscendingIcon.Value.Clone();
                }
                else if (info.GetSortDirection() == ListSortDirection.Descending)
                {
                    geo = DescendingIcon.Value.Clone();
                }

                if (geo != null)
                {
                    double height = GetVisibleHeaderHeight();
                    Rect rc = geo.Bounds;
                    // Centres the arrow vertically in the header using the geometry's
                    // untransformed bounds.
                    double top = (height - rc.Height) / 2;

                    double right = x + columns[i].GetWidth();
                    rc = geo.Bounds;
                    // Places the arrow so its right side lies 4 pixels inside the column's right
                    // edge.
                    double left = right - (rc.Width + 4);

                    geo.Transform = new TranslateTransform(left, top);
                    dc.DrawGeometry(sortArrowBrush, null, geo);

                    // Header text is narrowed by the arrow width plus 8 so it stops short of the
                    // arrow.
                    rc = geo.Bounds;
                    textPadding = rc.Width + 8;
                }

                double rw = info.GetWidth() - textPadding;

                // Headers are bold and kept one pixel shorter than the header so text does not
                // paint over the row below. GetText returns null for empty headers or columns too
                // narrow for one character.
                FormattedText ft = GetText(info.GetHeader(), true, rw, GetVisibleHeaderHeight() - 1, TextAlignment.Left, columnHeaderForeBrush);
                if (ft != null)
                {
                    // Centring uses the shared TextHeight, not the height of this formatted text.
                    double textTop = (GetVisibleHeaderHeight() - TextHeight) / 2;
                    dc.DrawText(ft, new Point(x + GetTextOffset(), textTop));
                }

                x += info.GetWidth();
                if (GetShowColumnLines())
                {
                    // Snapping keeps the 1-pixel separator on whole device pixels so it renders
                    // sharp instead of blurred over two pixels.
                    double lineX = WpfHelpers.SnapToPixel(x);
                    dc.DrawLine(columnLinePen, new Point(lineX, rcColumnHeaders.Top), new Point(lineX, rcColumnHeaders.Bottom));
                }
            }
        }

        #endregion

        #region Render No GridRows

        // Both branches return, so the row loop below never runs on a null or empty list.
        if (CollectionUtil.IsListNullOrEmpty(itemsSource))
        {
            if (!string.IsNullOrEmpty(GetEmptyMessage()))
            {
                double availableHeight = ViewportHeight - GetVisibleHeaderHeight();

                // Formatted 20 pixels narrower than the viewport and drawn at x = 10, leaving a
                // 10-pixel margin on each side while TextAlignment.Center centres it.
                FormattedText emptyMessageText = WpfUtil.FormatText(GetEmptyMessage(), fontFace, GetFontSize(), false, ViewportWidth - 20,
                    availableHeight, TextAlignment.Center, foreBrush, true);

                // The message is drawn only when it fits the space below the header; otherwise the
                // area stays blank.
                if (emptyMessageText.Height < availableHeight)
                {
                    double centerNoRows = GetVisibleHeaderHeight() + (availableHeight - TextHeight) / 2;
                    dc.DrawText(emptyMessageText, new Point(10, centerNoRows));
                    return;
                }
            }
            return;
        }

        #endregion

        #region Render row contents

        // Draws each visible row: background or selection colour, the focus rectangle, the cells,
        // then an optional divider.
        for (int row = firstRowIndex; row <= lastRowIndex; row++)
        {
            Rect rcRow = GetRowBounds(row);

            // In single-select mode only the current row is highlighted, even when the set holds
            // more items. In multi-select mode every row whose item is in the set is highlighted,
            // in the inactive colour while focus is elsewhere.
            if ((GetAllowMultiSelect() || row == GetSelectedIndex()) && GetSelectedItems().Contains(GetItemsSource()[row]))
                dc.DrawRectangle(this.IsKeyboardFocusWithin ? focusedRowBrush : inactiveSelectionBrush, null, rcRow);
            else
                dc.DrawRectangle(backBrush, null, rcRow);

            // The dashed rectangle marks the current row only while the grid has keyboard focus
            // and the focus row is enabled.
            if (row == GetSelectedIndex() && GetFocusRowEnabled() && this.IsKeyboardFocusWithin)
            {
                dc.DrawRectangle(null, GetFocusDashPen(), GetFocusBounds(rcRow));
            }

            // Each row restarts at the same shifted left edge as the header, keeping cells aligned
            // under their headers.
            double x2 = columnLeft;
            for (int column = firstColumnIndex; column <= lastColumnIndex; column++)
            {
                string text = GetTextForCell(row, column);

                // Width reserved for images in column 0. Example: 2 images of 16 plus padding 2
                // and gap 5 give 39.
                double stepIn = GetImageCount() * GetImageSize() + GetCellPadding() + GetImageGap();
                double rightEdge = columns[column].GetWidth() - 1;
                double leftEdge = x2 + GetTextOffset();

                ImageSource[] imageSources = null;

                // Images belong to column 0 only, and are drawn only while that column is within
                // the visible column range.
                if (column == 0 && GetImageCount() > 0)
                {
                    leftEdge += stepIn;
                    rightEdge -= stepIn;

                    // A provider takes priority; keys are read only when there is one key per
                    // image slot.
                    if (GetImageProvider() != null)
                    {
                        imageSources = GetImageProvider().Invoke(row);
                    }
                    else if (GetImageKeys() != null && GetImageKeys().Length == GetImageCount())
                    {
                        imageSources = new ImageSource[GetImageCount()];
                        for (var i = 0; i <= GetImageCount() - 1; i++)
                        {
                            imageSources[i] = GetRowPropertyValue(row, GetImageKeys()[i]) as ImageSource;
                        }
                    }
                }

                Brush textBrush;
                // A column foreground overrides everything. Otherwise the current row uses
                // selectedForeBrush, which InitializeTheme sets to the normal text colour.
                if (columns[column].GetForeground() != null)
                {
                    textBrush = columns[column].GetForeground();
                }
                else
                {
                    textBrush = row == GetSelectedIndex() ? selectedForeBrush : foreBrush;
                }

                // Runs for every column, but imageSources stays null outside column 0, so
                // DrawImages draws nothing there.
                DrawImages(dc, imageSources, x2, rcRow.Top, rcRow.Height);

                double maxHeight = clipHeight.HasValue ? clipHeight.Value : rowHeight - 1;

                // Width left for the text. Example: a 150-wide column 0 with a 39 step-in and text
                // offset 2 gives 150 - 1 - 39 - 2 = 108.
                FormattedText cellText = GetText(text, false, rightEdge - GetTextOffset(), maxHeight, columns[column].GetAlignment(), textBrush);

                if (cellText != null)
                {
                    // Text is centred vertically in the row using the shared TextHeight.
                    double top = rcRow.Top + (rcRow.Height - TextHeight) / 2;
                    dc.DrawText(cellText, new Point(leftEdge, top));
                }
                x2 += columns[column].GetWidth();
            }

            // The divider is drawn half a pixel above the row bottom so its 1-pixel line fills one
            // device row, and it spans the content width minus the horizontal offset.
            if (GetRowHasDivider() != null && GetRowHasDivider().Invoke(row))
            {
                dc.DrawLine(rowSeparatorPen, new Point(0, rcRow.Bottom - 0.5), new Point(ExtentWidth - HorizontalOffset, rcRow.Bottom - 0.5));
            }
        }

        #endregion
    }

    /// <summary>
    /// Draws the image strip of one cell left to right. Null entries leave an empty slot, so slot
    /// positions stay fixed for hit testing.
    /// </summary>
    private void DrawImages(DrawingContext dc, ImageSource[] imageSources, double left, double top, double height)
    {
        if (imageSources != null)
        {
            left += GetCellPadding();

            // Flooring the left edge and rounding the top up keeps images on whole pixels.
            double imageLeft = Math.Floor(left);
            double imageTop = Math.Ceiling(top + (height - GetImageSize()) / 2);
            for (var i = 0; i <= imageSources.Length - 1; i++)
            {
                if (imageSources[i] != null)
                {
                    // Height is forced to imageSize while width comes from the image itself. Every
                    // slot still advances by imageSize + 1.
                    dc.DrawImage(imageSources[i], new Rect(imageLeft, imageTop, imageSources[i].Width, GetImageSize()));
                }
                imageLeft += GetImageSize() + 1;
            }
        }
    }

    /// <summary>
    /// Returns the display text for a cell, or an empty string when either index is out of range or
    /// the value is null.
    /// </summary>
    private string GetTextForCell(int rowID, int columnID)
    {
        if (!NumberUtil.IsBetween(rowID, 0, GetItemCount() - 1, true, true) ||
            !NumberUtil.IsBetween(columnID, 0, columns.Count - 1, true, true))
        {
            return string.Empty;
        }

        object obj = GetRowPropertyValue(rowID, columns[columnID].BindingPath());

        if (obj == null)
            obj = string.Empty;
        return obj.ToString();
    }

    /// <summary>
    /// Formats text for drawing, or returns null when there is nothing to draw or no room for even
    /// one character.
    /// </summary>
    private FormattedText GetText(string text, bool bold, double maxWidth, double maxHeight, TextAlignment align, Brush brush)
    {
        if (string.IsNullOrEmpty(text))
        {
            return null;
        }

        // Caps the length before formatting, since the text is clipped to width anyway. The cast
        // applies to maxWidth, so the math is integer: with width 108 and a limit of 180 per 1000,
        // 108 * 180 / 1000 = 19 characters.
        int maxChars = (int)maxWidth * GetMaxTextLength() / 1000;
        if (maxChars <= 0)
        {
            return null;
        }
        if (text.Length > maxChars)
        {
            text = text.Substring(0, maxChars);
        }

        // The multiline abbreviation runs on the already truncated text; then it is formatted with
        // the instance typeface, size, weight, size limits and alignment.
        return WpfUtil.FormatText(StringUtil.AbbreviateMultilineTextWithEllipsis(text), fontFace,
                                  GetFontSize(),
                                  bold,
                                  maxWidth, maxHeight, align, brush, true);
    }
    #endregion

    #region Keyboard input

    /// <summary>
    /// Maps navigation keys to a new current row and passes it through SelectRow, which reads the
    /// modifier keys itself, so Shift extends the range and Ctrl only moves focus.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
        int newActiveIndex = GetSelectedIndex();
        // Exact comparison: Ctrl+Shift+A does not select all.
        bool ctrlDown = Keyboard.Modifiers == ModifierKeys.Control;
        switch (e.Key)
        {
            case Key.A:
                if (ctrlDown)
                {
                    SelectAll();
                    e.Handled = true;
                    return;
                }
                break;

            // From no selection (-1), Down moves to row 0. On the last row the index stays put but
            // the key is still handled.
            case Key.Down:
                if ((GetSelectedIndex() + 1) <= (GetItemCount() - 1))
                {
                    newActiveIndex = GetSelectedIndex() + 1;
                }
                e.Handled = true;
                break;

            case Key.Up:
                if ((GetSelectedIndex() - 1) >= 0)
                {
                    newActiveIndex = GetSelectedIndex() - 1;
                }
                e.Handled = true;
                break;

            // Moves by the count of fully visible rows, clamped to the last row. Example: row 5,
            // 10 visible, 12 items gives 15 > 11, so row 11.
            case Key.PageDown:
                if ((GetSelectedIndex() + visibleRowCount) <= (GetItemCount() - 1))
                {
                    newActiveIndex = GetSelectedIndex() + visibleRowCount;
                }
                else
                {
                    newActiveIndex = GetItemCount() - 1;
                }
                e.Handled = true;
                break;

            case Key.PageUp:
                if ((GetSelectedIndex() - visibleRowCount) >= 0)
                {
                    newActiveIndex = GetSelectedIndex() - visibleRowCount;
                }
                else
                {
                    newActiveIndex = 0;
                }
                e.Handled = true;
                break;

            case Key.Home:
                newActiveIndex = 0;
                e.Handled = true;
                break;

            case Key.End:
                // For an empty list this is -1, which passes the check below and clears the
                // selection. Home gives 0 and is skipped.
                newActiveIndex = GetItemCount() - 1;
                e.Handled = true;
                break;

            // Keeps the current row and passes toggle = true, so Ctrl+Space adds or removes the
            // current row in multi-select, and plain Space reduces the selection to it.
            case Key.Space:
                e.Handled = true;
                break;
        }

        // Unhandled keys such as letters fall through without selecting; type-ahead arrives
        // separately as text input.
        if (e.Handled && newActiveIndex < GetItemCount())
        {
            SelectRow(newActiveIndex, e.Key == Key.Space);
        }

        base.OnKeyDown(e);
    }
    #endregion

    #region Mouse input

    /// <summary>
    /// Focus comes first so later keys reach the grid and the selection uses the focused colours. A
    /// single left click selects on release, not here.
    /// </summary>
    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        Focus();
        // Only the left button is handled here; the right button acts on release in OnMouseUp.
        if (e.ChangedButton != MouseButton.Left)
        {
            return;
        }
        Point pt = e.GetPosition(this);
        int resizeColumn = GetResizeColumnAtPoint(pt);

        // The second press of a double-click either auto-sizes a column from its edge or activates
        // the row under the pointer.
        if (e.ClickCount == 2)
        {
            if (resizeColumn > -1)
            {
                // The suppression flag stops the release of this double-click from also sorting
                // the column whose edge was hit.
                AutoSizeColumn(resizeColumn);
                suppressHeaderClick = true;
            }
            // A double-click anywhere else in the header does nothing more.
            if (IsInHeader(pt))
            {
                return;
            }
            // Selects without toggling; a press in empty space clears the selection unless
            // extendOnClick clamps it to a visible row.
            if (!HitTestSelect(pt, GetExtendOnClick(), false))
            {
                return;
            }
            if (GetSelectedIndex() > -1)
            {
                GetRowActivated()?.Invoke(GetSelectedIndex());
            }
        }
        else if (GetShowColumnLines() && resizeColumn > -1)
        {
            // Starts a drag on a column edge. Capturing the mouse keeps move and release events
            // coming even when the pointer leaves the grid.
            resizeColumnIndex = resizeColumn;
            resizeStartX = pt.X;
            resizeStartWidth = columns[resizeColumnIndex].GetWidth();
            CaptureMouse();
        }
        base.OnMouseDown(e);
    }

    /// <summary>
    /// Without a drag: updates the cursor, hover selection and tooltip. During a drag: resizes the
    /// captured column from the pointer's travel since mouse down.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);

        Point pt = e.GetPosition(this);

        if (resizeColumnIndex == -1)
        {
            if (GetShowColumnLines() && GetResizeColumnAtPoint(pt) > -1)
            {
                this.Cursor = Cursors.SizeWE;
            }
            else
            {
                this.Cursor = Cursors.Arrow;
            }

            // In hover mode the row under the pointer becomes selected as it moves, with no
            // toggling.
            if (GetSelectionMode() == ItemTemplateInfo.HoverSelect)
            {
                HitTestSelect(pt, GetExtendOnClick(), false);
            }

            ShowToolTip(pt);

            return;
        }

        // Example: a start width of 120 and a drag of +37.6 gives 157.6, inside the 25 to 1000
        // range, stored as 157 after the int cast.
        double delta = pt.X - resizeStartX;

        double newSize = resizeStartWidth + delta;

        NumberUtil.MakeBetween(ref newSize, 25, 1000);

        if (columns[resizeColumnIndex].GetWidth() != newSize)
        {
            columns[resizeColumnIndex].SetWidth((int)newSize);
        }

        // The extent width changes with the column, so the scroll range and the ScrollOwner's
        // scrollbars must be refreshed.
        RecalculateScrolling();
        ScrollOwner.InvalidateScrollInfo();

        this.InvalidateMeasure();
        this.InvalidateArrange();
    }

    /// <summary>
    /// On left release: ends a resize, sorts from a header click, or selects and reports the
    /// clicked row or image. On right release: selects if needed and opens the context menu.
    /// </summary>
    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
        // Always released, so a drag ends even if the button comes up over another column or
        // outside the grid.
        this.ReleaseMouseCapture();

        Point pt = e.GetPosition(this);
        int resizeColumn = GetResizeColumnAtPoint(pt);
        int headerColumn = GetHeaderColumnAtPoint(pt);

        if (e.ChangedButton == MouseButton.Left)
        {
            // The suppression flag is cleared on every left release, so it affects only the
            // release right after an edge double-click.
            bool suppressSort = suppressHeaderClick;
            suppressHeaderClick = false;
            // The release that ends a drag only clears the drag state; it neither sorts nor
            // selects.
            if (resizeColumnIndex > -1)
            {
                resizeColumnIndex = -1;
                resizeStartX = 0;
                resizeStartWidth = 0;
            }
            else if (GetSortOnHeaderClick() && !suppressSort &&
                     headerColumn > -1 && resizeColumn == -1)
            {
                ColumnDefinition clickedColumn = GetColumns()[headerColumn];

                // Any other sorted column is cleared first, keeping at most one column sorted,
                // which GetSortedColumn needs because SingleOrDefault throws on more than one.
                ColumnDefinition sortedColumn = GetSortedColumn();

                if (sortedColumn != null && !ReferenceEquals(sortedColumn, clickedColumn))
                {
                    sortedColumn.SetSortDirection(null);
                }

                // Order of states: unsorted, then Ascending, then Descending, then back to
                // Ascending; a header click never returns a column to unsorted.
                if (!clickedColumn.GetSortDirection().HasValue)
                {
                    clickedColumn.SetSortDirection(ListSortDirection.Ascending);
                }
                else
                {
                    clickedColumn.SetSortDirection(clickedColumn.GetSortDirection() == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending);
                }

                SortByColumn(clickedColumn);
            }
            else
            {
                // Releases in the header without sorting land here, and HitTestSelect refuses
                // them. Toggle is true so Ctrl-click flips a row's membership.
                if (!HitTestSelect(pt, GetExtendOnClick(), true))
                {
                    return;
                }
                if (GetSelectedIndex() > -1)
                {
                    // The image index comes from the pointer X alone, so the image callback takes
                    // priority over rowClicked when an image slot is hit.
                    int imageIndex = GetImageIndexAt(pt.X);

                    if (imageIndex > -1 && GetCellClicked() != null)
                    {
                        GetCellClicked().Invoke(GetSelectedIndex(), imageIndex);
                        return;
                    }
                    GetRowClicked()?.Invoke(GetSelectedIndex());
                }
            }
        }
        else if (e.ChangedButton == MouseButton.Right)
        {
            // With several rows selected, the hit test is skipped so the existing multi-selection
            // survives a right-click; otherwise the row under the pointer is selected first.
            if (GetSelectedItems().Count <= 1 && !HitTestSelect(pt, GetExtendOnClick(), false))
            {
                return;
            }

            // The menu opens only when the current row is part of the selected set.
            if (GetSelectedIndex() > -1 && GetSelectedItems().Contains(GetSelectedItem()) && GetContextMenu() != null)
            {
                GetContextMenu().IsOpen = true;
            }
        }
        base.OnMouseUp(e);
    }

    /// <summary>
    /// Closes the tooltip as the pointer leaves; ShowToolTip reopens it on the next move inside.
    /// </summary>
    protected override void OnMouseLeave(MouseEventArgs e)
    {
        HideTooltip();
        base.OnMouseLeave(e);
    }
    #endregion

    #region Selection
    /// <summary>
    /// Scrolls only when the row lies outside firstRowIndex..lastRowIndex. The partly shown extra
    /// row counts as visible. It returns whether it scrolled, so callers redraw themselves only
    /// when it did not, because ScrollToOffset already redraws.
    /// </summary>
    public bool ScrollRowIntoView(int index, bool centerIfPossible)
    {
        bool scrolled = false;
        if (ViewportHeight > 0 && index != -1)
        {
            // Above the view: the row goes to the top, or with centring about half a page lower,
            // never past the start of the list.
            if (index < firstRowIndex)
            {
                int space = 0;
                if (centerIfPossible)
                {
                    // Example: index 3 with 10 visible rows gives space 5, clamped to 3, so the
                    // offset becomes 0.
                    space = visibleRowCount / 2;
                    if ((index - space) < 0)
                    {
                        space = index;
                    }
                }
                // The header height added here is subtracted again on the next line, leaving
                // (index - space) * rowHeight.
                double newOffset = ((index - space) * GetRowHeight()) + GetVisibleHeaderHeight();
                SetVerticalOffset(newOffset - GetVisibleHeaderHeight());
                scrolled = true;
            }
            else if (index > lastRowIndex)
            {
                int oversize = 0;
                if (centerIfPossible)
                {
                    oversize = visibleRowCount / 2;
                    // Centring below the view is limited so the offset never aims past the last
                    // row.
                    if ((index + oversize) > GetItemCount() - 1)
                    {
                        oversize = GetItemCount() - index - 1;
                    }
                }
                double newOffset = ((index + oversize) * GetRowHeight()) + GetVisibleHeaderHeight();
                // Aligns the row's bottom with the viewport bottom; ScrollToOffset then rounds up
                // to a whole row. Example: index 30, rows 20, header 20, viewport 230 give 600 +
                // 40 - 230 + 1 = 411, snapped to 420.
                SetVerticalOffset((newOffset + GetVisibleHeaderHeight()) - ViewportHeight + 1);
                scrolled = true;
            }
        }
        return scrolled;
    }

    /// <summary>
    /// Public counterpart of GetVisibleHeaderHeight, returning 0 while the header is hidden.
    /// </summary>
    public double GetHeaderHeight()
    {
        if (!showHeader)
            return 0;

        return headerHeight;
    }

    public void SetHeaderHeight(double value)
    {
        headerHeight = value;
        RecalculateScrolling();
    }

    private double GetVisibleHeaderHeight()
    {
        if (!showHeader)
            return 0;

        return headerHeight;
    }

    public bool GetShowHeader()
    {
        return showHeader;
    }

    public void SetShowHeader(bool value)
    {
        showHeader = value;
        RecalculateScrolling();
    }

    public int GetSelectedIndex()
    {
        return selectedIndex;
    }

    /// <summary>
    /// Moves only the current index. It neither changes the selected set nor redraws nor raises
    /// selectionChanged, so callers pair it with those steps.
    /// </summary>
    public void SetSelectedIndex(int index)
    {
        selectedIndex = index;
    }

    public HashSet<object> GetSelectedItems()
    {
        return selectedItems;
    }

    /// <summary>
    /// Replaces the set by reference; nothing from the old set is carried over.
    /// </summary>
    public void SetSelectedItems(HashSet<object> value)
    {
        selectedItems = value;
    }

    public bool GetAllowMultiSelect()
    {
        return allowMultiSelect;
    }

    public void SetAllowMultiSelect(bool value)
    {
        allowMultiSelect = value;
    }

    public ItemTemplateInfo GetSelectionMode()
    {
        return selectionMode;
    }

    public void SetSelectionMode(ItemTemplateInfo value)
    {
        selectionMode = value;
    }

    public bool GetExtendOnClick()
    {
        return extendOnClick;
    }

    public void SetExtendOnClick(bool value)
    {
        extendOnClick = value;
    }

    public bool GetFocusRowEnabled()
    {
        return focusRowEnabled;
    }

    public void SetFocusRowEnabled(bool value)
    {
        focusRowEnabled = value;
    }

    /// <summary>
    /// Moves the current index unless it is already there or canSelectRow refuses. It leaves the
    /// selected set alone.
    /// </summary>
    public bool TrySelectRow(int index)
    {
        // Reselecting the current index returns false. Callers that must still act on the current
        // row (reduce the selection to it, or toggle it) skip this call for it.
        if (GetSelectedIndex() == index)
        {
            return false;
        }
        // The veto sees the requested index, including -1 when the selection is about to be
        // cleared.
        if (GetCanSelectRow() != null && !GetCanSelectRow().Invoke(index))
        {
            return false;
        }

        SetSelectedIndex(index);

        return true;
    }

    /// <summary>
    /// Requires the current index to be within the list; it reads the list directly.
    /// </summary>
    public object GetSelectedItem()
    {
        if (GetSelectedIndex() == -1)
        {
            return null;
        }

        return GetItemsSource()[GetSelectedIndex()];
    }

    /// <summary>
    /// A non-null item becomes current and joins the selected set without removing other members;
    /// null clears everything. The callback is raised in both cases.
    /// </summary>
    public void SetSelectedItem(object item)
    {
        if (item != null)
        {
            // An item missing from the list gives index -1 here while still being added to the set
            // below.
            SetSelectedIndex(GetItemsSource().IndexOf(item));

            if (!GetSelectedItems().Contains(item))
            {
                GetSelectedItems().Add(item);
            }
        }
        else
        {
            GetSelectedItems().Clear();
            SetSelectedIndex(-1);
        }

        GetSelectionChanged()?.Invoke();
    }

    /// <summary>
    /// Row bounds and the mouse position are both in this element's coordinates, so no scroll
    /// conversion is needed.
    /// </summary>
    public bool IsMouseOverSelectedRow()
    {
        if (GetSelectedIndex() == -1)
        {
            return false;
        }
        Rect rc = GetRowBounds(GetSelectedIndex());

        Point ptCursor = Mouse.GetPosition(this);
        return rc.Contains(ptCursor);
    }

    /// <summary>
    /// Selects the row under the pointer with toggling and without clamping, so the pointer below
    /// the last row clears the selection.
    /// </summary>
    public void UpdateHoverFromMouse()
    {
        Point pt = Mouse.GetPosition(this);
        HitTestSelect(pt, false, true);
    }

    /// <summary>
    /// Converts a point to a row and hands it to SelectRow. A point in the header returns false and
    /// leaves the selection untouched.
    /// </summary>
    private bool HitTestSelect(Point pt, bool clampToVisible, bool toggle)
    {
        if (pt.Y < GetVisibleHeaderHeight())
        {
            return false;
        }

        // Points outside the visible rows become -1, which clears the selection, unless
        // clampToVisible snaps them to the first or last visible row.
        int hitIndex = GetHitRowIndex(pt.Y, clampToVisible);
        return SelectRow(hitIndex, toggle);
    }

    /// <summary>
    /// Applies a selection gesture at a row using the modifier keys held now. It returns false only
    /// when the gesture is refused, and true even when nothing changed.
    /// </summary>
    private bool SelectRow(int index, bool toggle)
    {
        bool changed = false;
        // Exact comparisons mean Ctrl+Shift matches neither and is treated as a plain click.
        bool ctrlDown = Keyboard.Modifiers == ModifierKeys.Control;
        bool shiftDown = Keyboard.Modifiers == ModifierKeys.Shift;

        // Clicking empty space clears the selection unless a modifier is held, which keeps a
        // multi-selection intact.
        if (index == -1)
        {
            if (ctrlDown || shiftDown)
            {
                return false;
            }
            if (!TrySelectRow(index))
            {
                return false;
            }
            GetSelectedItems().Clear();
            changed = true;
            anchorIndex = 0;
        }
        else if (!GetAllowMultiSelect() || (!ctrlDown && !shiftDown))
        {
            // A plain click on a row that is already the only selected one changes nothing and
            // raises no callback.
            if (GetSelectedIndex() != index || GetSelectedItems().Count != 1)
            {
                if (GetSelectedIndex() != index && !TrySelectRow(index))
                {
                    return false;
                }
                GetSelectedItems().Clear();
                // A plain selection also resets the Shift anchor to this row.
                anchorIndex = GetSelectedIndex();
                GetSelectedItems().Add(GetItemsSource()[GetSelectedIndex()]);
                changed = true;
            }
        }
        else if (ctrlDown)
        {
            // With Ctrl the current row moves, but membership changes only when toggle is set: a
            // Ctrl-click or Ctrl+Space flips the row, while Ctrl+arrow keys only move focus.
            if (GetSelectedIndex() != index && !TrySelectRow(index))
            {
                return false;
            }
            if (toggle)
            {
                if (GetSelectedItems().Contains(GetItemsSource()[GetSelectedIndex()]))
                    GetSelectedItems().Remove(GetItemsSource()[GetSelectedIndex()]);
                else
                    GetSelectedItems().Add(GetItemsSource()[GetSelectedIndex()]);
            }
            changed = true;
        }
        else if (shiftDown)
        {
            // TrySelectRow refuses the current row, so Shift on the current row returns false
            // without rebuilding the range.
            if (!TrySelectRow(index))
            {
                return false;
            }
            GetSelectedItems().Clear();

            // The range replaces the set and runs in either direction. Example: anchor 2,
            // Shift-click 6 selects rows 2 to 6, then a Shift-click on 0 selects rows 0 to 2.
            int low = anchorIndex;
            int high = GetSelectedIndex();
            if (low > high)
            {
                HelperUtil.Swap(ref low, ref high);
            }
            for (var i = low; i <= high; i++)
                GetSelectedItems().Add(GetItemsSource()[i]);

            changed = true;
        }

        // Scrolling the current row into view redraws by itself; otherwise an explicit redraw
        // shows the new selection.
        if (changed)
        {
            if (!ScrollRowIntoView(GetSelectedIndex(), false))
            {
                RedrawVisual();
            }
            GetSelectionChanged()?.Invoke();
        }
        return true;
    }

    /// <summary>
    /// Adds every item, without asking canSelectRow and regardless of multi-select mode. A row
    /// becomes current only when none was.
    /// </summary>
    public void SelectAll()
    {
        GetSelectedItems().Clear();

        if (GetItemsSource() != null)
        {
            foreach (var obj in GetItemsSource())
                GetSelectedItems().Add(obj);
        }

        // With items and no current row, row 0 becomes current so keyboard navigation has a
        // starting point.
        if ((GetSelectedIndex() == -1) && GetSelectedItems().Any())
        {
            SetSelectedIndex(0);
        }
        RedrawVisual();

        GetSelectionChanged()?.Invoke();
    }

    /// <summary>
    /// Raises selectionChanged even when nothing was selected.
    /// </summary>
    public void ClearSelection(bool redraw)
    {
        GetSelectedItems().Clear();
        SetSelectedIndex(-1);
        if (redraw)
        {
            RedrawVisual();
        }
        GetSelectionChanged()?.Invoke();
    }
    #endregion

    #region Items
    /// <summary>
    /// Appends an item, re-sorts if a column is sorted, and optionally selects it, makes it current
    /// and scrolls to it.
    /// </summary>
    public void AddItem(object item, bool selectItem, bool clearPreviousSelection, bool scrollIntoView, bool makeCurrent)
    {
        if (GetItemsSource() == null || item == null)
            return;

        GetItemsSource().Add(item);
        // Re-sorting can move the new item away from the end, which is why its position is looked
        // up with IndexOf below.
        ResortCurrentColumn();

        // Clears the set but not the current index, and on its own it does not raise the callback.
        if (clearPreviousSelection)
        {
            GetSelectedItems().Clear();
        }

        bool wasSelectionChanged = false;
        if (selectItem && !GetSelectedItems().Contains(item))
        {
            GetSelectedItems().Add(item);
            wasSelectionChanged = true;
        }
        if (makeCurrent)
        {
            SetSelectedIndex(GetItemsSource().IndexOf(item));
        }

        // Scrolls to the current row, which is the new item only when makeCurrent is set.
        if (scrollIntoView && !ScrollRowIntoView(GetSelectedIndex(), false))
        {
            RedrawVisual();
        }

        // The anchor goes back to row 0 because row positions may have shifted.
        anchorIndex = 0;

        if (wasSelectionChanged)
        {
            GetSelectionChanged()?.Invoke();
        }
    }

    /// <summary>
    /// Removes an item and repairs the selection. SetSelectedItem raises the callback itself, and
    /// it is raised again below when the removed item was selected.
    /// </summary>
    public void RemoveItem(object item, bool redraw)
    {
        if (GetItemsSource() == null || item == null)
            return;
        if (GetItemsSource().IndexOf(item) <= -1)
            return;

        // The current item is captured before removal because the index becomes stale once the
        // rows after it shift up.
        object currItem = GetSelectedItem();
        GetItemsSource().Remove(item);
        bool wasSelectionChanged = false;
        if (GetSelectedItems().Contains(item))
        {
            GetSelectedItems().Remove(item);
            wasSelectionChanged = true;
        }
        // With no current row, currItem is null and the else branch passes null, which clears the
        // entire selection.
        if (currItem == item)
        {
            SetSelectedItem(null);
        }
        else
        {
            // Re-selecting the kept current item recomputes its index after the shift.
            SetSelectedItem(currItem);
        }
        if (redraw)
        {
            RedrawVisual();
        }

        anchorIndex = 0;

        if (wasSelectionChanged)
        {
            GetSelectionChanged()?.Invoke();
        }
    }

    /// <summary>
    /// Swaps an item in place, keeping its row and its selected state. No re-sort, scroll or
    /// selectionChanged follows.
    /// </summary>
    public void ReplaceItem(object originalItem, object newItem, bool redraw)
    {
        if (GetItemsSource() == null || originalItem == null || newItem == null)
            return;
        int index = GetItemsSource().IndexOf(originalItem);
        if (index <= -1)
            return;

        // Remove takes the first matching item, the same one IndexOf found, so the insert puts the
        // new item back at that position.
        GetItemsSource().Remove(originalItem);
        GetItemsSource().Insert(index, newItem);
        if (GetSelectedItems().Contains(originalItem))
        {
            GetSelectedItems().Remove(originalItem);
            GetSelectedItems().Add(newItem);
        }
        if (redraw)
        {
            RedrawVisual();
        }
    }

    /// <summary>
    /// Sizes the column to its widest content with no upper cap beyond the 25 to 1000 clamp.
    /// </summary>
    private void AutoSizeColumn(int index)
    {
        columns[index].SetWidth(ComputeColumnWidth(index, 0));
        RedrawVisual();
    }

    /// <summary>
    /// Measures the bold header and every item's text in the column, not just the visible rows, so
    /// cost grows with the list. Returns the widest plus padding, clamped to 25..1000, then capped
    /// by maxWidth when positive.
    /// </summary>
    public double ComputeColumnWidth(int columnIndex, double maxWidth)
    {
        double padding = GetTextOffset() * 2;

        // With no list there is nothing to measure and 0 is returned before the minimum clamp
        // applies.
        if (itemsSource == null)
            return 0;

        double columnWidth = 0;

        if (GetShowHeader())
        {
            columnWidth = WpfUtil.FormatText(columns[columnIndex].GetHeader(), GetFontFamily(), GetFontSize(), true, foreBrush).Width + padding;
        }

        // Column 0 also reserves the image strip, the same step-in used when drawing. Example:
        // widest text 80 with offset 2 gives 84, or 123 with a 39 step-in.
        double imageWidth = columnIndex == 0 ? GetImageCount() * GetImageSize() + GetCellPadding() + GetImageGap() : 0;

        for (int i = 0; i <= itemsSource.Count - 1; i++)
        {
            double currSize = WpfUtil.FormatText(GetTextForCell(i, columnIndex), GetFontFamily(), GetFontSize(), false, foreBrush).Width + padding + imageWidth;

            if (currSize > columnWidth)
            {
                columnWidth = currSize;
            }
        }

        double result = columnWidth;
        // Example: a widest cell of 12 becomes 25, and 1500 becomes 1000. A maxWidth of 300 would
        // then cut 1000 to 300.
        NumberUtil.MakeBetween(ref result, 25, 1000);
        if (maxWidth > 0 && result > maxWidth)
        {
            result = maxWidth;
        }

        return result;
    }

    public bool GetSortOnHeaderClick()
    {
        return sortOnHeaderClick;
    }

    public void SetSortOnHeaderClick(bool value)
    {
        sortOnHeaderClick = value;
    }

    /// <summary>
    /// Re-applies the current sort after the list changes; it does nothing when no column is
    /// sorted.
    /// </summary>
    public void ResortCurrentColumn()
    {
        SortByColumn(GetSortedColumn());
    }

    /// <summary>
    /// Sorts the list in place by the column's binding path when the column has a direction. Null
    /// or unsorted columns are ignored.
    /// </summary>
    private void SortByColumn(ColumnDefinition column)
    {
        if (GetItemsSource() == null)
        {
            return;
        }

        if (column != null && column.GetSortDirection().HasValue)
        {
            object item = GetSelectedItem();
            string property = column.BindingPath();
            // ArrayList.Adapter wraps the IList so it is sorted through its own indexer,
            // reordering the caller's list. The getter and a descending flag go to the comparer.
            ArrayList.Adapter(GetItemsSource()).Sort(new FastObjectComparer(property, propertyGetter, column.GetSortDirection() == ListSortDirection.Descending));

            if (item != null)
            {
                // The selected set holds objects and survives the sort; only the current index
                // must be found again. The Shift anchor keeps its old index.
                SetSelectedIndex(GetItemsSource().IndexOf(item));
                if (!ScrollRowIntoView(GetSelectedIndex(), false))
                {
                    RedrawVisual();
                }
            }
            else
            {
                RedrawVisual();
            }
        }
    }

    /// <summary>
    /// Throws if more than one column has a direction; the header click path keeps that from
    /// happening.
    /// </summary>
    public ColumnDefinition GetSortedColumn()
    {
        return columns.SingleOrDefault(x => x.GetSortDirection().HasValue);
    }

    /// <summary>
    /// Moving requires exactly one selected row that is not already at the top.
    /// </summary>
    public bool CanMoveItemUp()
    {
        return GetSelectedItems().Count == 1 && GetSelectedIndex() > 0;
    }

    public bool CanMoveItemDown()
    {
        return GetSelectedItems().Count == 1 && GetSelectedIndex() < GetItemsSource().Count - 1;
    }

    /// <summary>
    /// Moves the single selected item one row up and keeps it selected.
    /// </summary>
    public void MoveItemUp()
    {
        if (!CanMoveItemUp())
        {
            return;
        }

        object previousSelectedItem = GetSelectedItem();
        int iIndex = GetItemsSource().IndexOf(previousSelectedItem);

        // Removing before inserting at index - 1 places the item directly before its former upper
        // neighbour.
        GetItemsSource().Remove(previousSelectedItem);
        GetItemsSource().Insert(iIndex - 1, previousSelectedItem);

        // Recomputes the current index at the new position and raises selectionChanged.
        SetSelectedItem(previousSelectedItem);

        // A manual reorder no longer matches any sort, so the arrows are cleared.
        ClearSortIndicators();
        RedrawVisual();
    }

    public void MoveItemDown()
    {
        if (!CanMoveItemDown())
        {
            return;
        }
        object previousSelectedItem = GetSelectedItem();
        int iIndex = GetItemsSource().IndexOf(previousSelectedItem);

        GetItemsSource().Remove(previousSelectedItem);
        GetItemsSource().Insert(iIndex + 1, previousSelectedItem);

        SetSelectedItem(previousSelectedItem);

        ClearSortIndicators();
        RedrawVisual();
    }
    #endregion

    #region Type-ahead search
    public string GetSearchProperty()
    {
        return searchProperty;
    }

    public void SetSearchProperty(string value)
    {
        searchProperty = value;
    }

    /// <summary>
    /// Every text input event runs a fresh search with just that text; characters are not
    /// accumulated between keystrokes.
    /// </summary>
    void OnTextInputComposition(object sender, TextCompositionEventArgs e)
    {
        SearchAndSelect(e.Text);
        // Marked handled even when type-ahead is off and nothing was searched.
        e.Handled = true;
    }

    /// <summary>
    /// Searches from the row after the current one to the end, then wraps from row 0 up to the row
    /// before it, so the current row itself is never matched.
    /// </summary>
    private void SearchAndSelect(string s)
    {
        if (string.IsNullOrEmpty(GetSearchProperty()))
            return;

        // Example: items Apple, Avocado, Banana with row 0 current and "a" typed select row 1.
        // Typing "a" again finds nothing in row 2, wraps and selects row 0.
        int index = GetSelectedIndex() == -1 ? 0 : GetSelectedIndex() + 1;

        if (!SelectFirstMatch(s, index, GetItemCount() - 1) && GetSelectedIndex() > -1)
        {
            SelectFirstMatch(s, 0, GetSelectedIndex() - 1);
        }
    }

    /// <summary>
    /// Selects the first row in first..last whose search property starts with s, ignoring case, and
    /// reports whether one was found.
    /// </summary>
    private bool SelectFirstMatch(string s, int first, int last)
    {
        for (int i = first; i <= last; i++)
        {
            object item = GetRowPropertyValue(i, GetSearchProperty());
            if (item != null && StringUtil.StringStartsWithCaseInsensitive(item.ToString(), s))
            {
                // Bypasses canSelectRow and leaves the Shift anchor where it was.
                SetSelectedIndex(i);
                // The found row becomes the only selected row, as a plain click makes it.
                GetSelectedItems().Clear();
                GetSelectedItems().Add(GetItemsSource()[i]);
                if (!ScrollRowIntoView(GetSelectedIndex(), false))
                {
                    RedrawVisual();
                }
                GetSelectionChanged()?.Invoke();
                return true;
            }
        }
        return false;
    }
    #endregion

    public int GetVisibleRowCount()
    {
        return visibleRowCount;
    }

    public int GetVisibleColumnCount()
    {
        return visibleColumnCount;
    }

    public int GetFirstRowIndex()
    {
        return firstRowIndex;
    }

    public int GetLastRowIndex()
    {
        return lastRowIndex;
    }

    public int GetFirstColumnIndex()
    {
        return firstColumnIndex;
    }

    public int GetLastColumnIndex()
    {
        return lastColumnIndex;
    }

    /// <summary>
    /// Records the available size as the viewport and pulls the offsets back when content shrank or
    /// now fits, before recomputing the visible range.
    /// </summary>
    protected override Size MeasureOverride(Size constraint)
    {
        // An unconstrained measure stores an infinite viewport, which leads both offsets to 0 and
        // makes OnRender skip drawing.
        viewSize = constraint;
        RecalculateExtent();

        double viewableWidth = ViewportWidth;
        // Content that fits horizontally scrolls back to 0.
        if (viewableWidth >= extentSize.Width)
        {
            SetHorizontalOffset(0);
        }
        else if (scrollOffset.X + viewableWidth >= extentSize.Width)
        {
            // Example: an extent of 1000, viewport 300 and offset 800 are pulled back to 700.
            SetHorizontalOffset(extentSize.Width - viewableWidth);
        }

        double viewableHeight = ViewportHeight;
        if (viewableHeight >= extentSize.Height)
        {
            SetVerticalOffset(0);
        }
        else if (scrollOffset.Y + viewableHeight >= extentSize.Height)
        {
            SetVerticalOffset(extentSize.Height - viewableHeight);
        }

        // The offsets may have just changed, so the visible ranges are refreshed last.
        RecalculateVisibleScrollRange();

        return base.MeasureOverride(constraint);
    }

    /// <summary>
    /// Refreshes the ranges and tells the ScrollOwner to re-read extent, viewport and offsets so
    /// its scrollbars match.
    /// </summary>
    protected override Size ArrangeOverride(Size arrangeSize)
    {
        RecalculateScrolling();
        ScrollOwner.InvalidateScrollInfo();
        return base.ArrangeOverride(arrangeSize);
    }

    /// <summary>
    /// Routed through ScrollToOffset so clamping and, vertically, row snapping always apply.
    /// </summary>
    public void SetHorizontalOffset(double value)
    {
        ScrollToOffset(value, scrollOffset.Y);
    }

    public void SetVerticalOffset(double value)
    {
        ScrollToOffset(scrollOffset.X, value);
    }

    /// <summary>
    /// Returns the rectangle unchanged and never scrolls; this element draws its content instead of
    /// hosting child visuals.
    /// </summary>
    public Rect MakeVisible(Visual visual, Rect rectangle)
    {
        return rectangle;
    }

    #region IScrollInfo Members
    /// <summary>
    /// Stored for the IScrollInfo contract and not read anywhere in this class.
    /// </summary>
    private bool _canVerticallyScroll;
    private bool _canHorizontallyScroll;

    public bool CanVerticallyScroll
    {
        get { return _canVerticallyScroll; }
        set
        {
            _canVerticallyScroll = value;
        }
    }

    public bool CanHorizontallyScroll
    {
        get { return _canHorizontallyScroll; }
        set
        {
            _canHorizontallyScroll = value;
        }
    }

    public double ExtentWidth
    {
        get { return extentSize.Width; }
    }

    public double ExtentHeight
    {
        get { return extentSize.Height; }
    }

    public double ViewportWidth
    {
        get { return viewSize.Width; }
    }

    public double ViewportHeight
    {
        get { return viewSize.Height; }
    }

    public double HorizontalOffset
    {
        get { return scrollOffset.X; }
    }

    public double VerticalOffset
    {
        get { return scrollOffset.Y; }
    }

    private ScrollViewer _scrollOwner;
    /// <summary>
    /// Assigned by the hosting ScrollViewer. OnLoaded, RefreshLayout, mouse resizing and
    /// ArrangeOverride all dereference it.
    /// </summary>
    public ScrollViewer ScrollOwner
    {
        get { return _scrollOwner; }
        set
        {
            _scrollOwner = value;
        }
    }

    /// <summary>
    /// Vertical steps are whole rows; horizontal line steps are 10 pixels.
    /// </summary>
    public void LineDown()
    {
        SetVerticalOffset(VerticalOffset + GetRowHeight());
    }

    public void LineLeft()
    {
        SetHorizontalOffset(HorizontalOffset - 10);
    }

    public void LineRight()
    {
        SetHorizontalOffset(HorizontalOffset + 10);
    }

    public void LineUp()
    {
        SetVerticalOffset(VerticalOffset - GetRowHeight());
    }

    /// <summary>
    /// The wheel moves six rows per notch.
    /// </summary>
    public void MouseWheelDown()
    {
        SetVerticalOffset(VerticalOffset + GetRowHeight() * 6);
        // Rows move under a still pointer, so hover selection is re-run after scrolling.
        Point pt = Mouse.GetPosition(this);
        if (GetSelectionMode() == ItemTemplateInfo.HoverSelect)
        {
            HitTestSelect(pt, GetExtendOnClick(), false);
        }
    }

    public void MouseWheelLeft()
    {
        SetHorizontalOffset(HorizontalOffset - 30);
    }

    public void MouseWheelRight()
    {
        SetHorizontalOffset(HorizontalOffset + 30);
    }

    public void MouseWheelUp()
    {
        SetVerticalOffset(VerticalOffset - GetRowHeight() * 6);
        Point pt = Mouse.GetPosition(this);
        if (GetSelectionMode() == ItemTemplateInfo.HoverSelect)
        {
            HitTestSelect(pt, GetExtendOnClick(), false);
        }
    }

    /// <summary>
    /// Paging moves by the full viewport height, header included, then ScrollToOffset rounds the
    /// result up to a whole row.
    /// </summary>
    public void PageDown()
    {
        SetVerticalOffset(VerticalOffset + ViewportHeight);
    }

    public void PageLeft()
    {
        SetHorizontalOffset(HorizontalOffset - ViewportWidth);
    }

    public void PageRight()
    {
        SetHorizontalOffset(HorizontalOffset + ViewportWidth);
    }

    public void PageUp()
    {
        SetVerticalOffset(VerticalOffset - ViewportHeight);
    }
    #endregion

    #region Column logic
    /// <summary>
    /// Sum of all column widths, used as the extent width.
    /// </summary>
    public double ComputeTotalColumnWidth()
    {
        double colWidth = 0;
        for (int i = 0; i <= columns.Count - 1; i++)
        {
            colWidth += columns[i].GetWidth();
        }

        return colWidth;
    }

    /// <summary>
    /// Content-space left edge of a column: the sum of the widths before it. Example: widths 100,
    /// 150, 80 give 250 for column 2. A negative index gives 0.
    /// </summary>
    public double ComputeColumnOffset(int column)
    {
        double totalColWidth = 0;

        for (int i = 0; i <= column; i++)
        {
            if (i == column)
            {
                return totalColWidth;
            }

            totalColWidth += columns[i].GetWidth();
        }

        return totalColWidth;
    }

    /// <summary>
    /// Finds the column containing a content-space x. With the pointer past the last column,
    /// returnLastColumnWhenPastEnd picks the last column instead of -1.
    /// </summary>
    public int GetColumnIndexAtOffset(double x, bool returnLastColumnWhenPastEnd)
    {
        int colIndex = -1;
        // Left of the content, the flag picks column 0.
        if (x < 0)
        {
            if (returnLastColumnWhenPastEnd)
            {
                colIndex = 0;
            }
            return colIndex;
        }
        double totalColWidth = 0;
        for (int i = 0; i <= columns.Count - 1; i++)
        {
            double sum = totalColWidth + columns[i].GetWidth();
            // Both ends are inclusive, so a shared edge belongs to the left column. Example:
            // widths 100, 150 and x = 100 give column 0.
            if (NumberUtil.IsBetween(x, totalColWidth, sum, true, true))
            {
                colIndex = i;
                break;
            }
            totalColWidth = sum;
        }
        // With no columns, the past-end fallback is columns.Count - 1, which is still -1.
        if (colIndex == -1 & returnLastColumnWhenPastEnd)
        {
            colIndex = columns.Count - 1;
        }

        return colIndex;
    }

    /// <summary>
    /// Returns the first column whose right edge lies within nearness of x, the edge used for
    /// resizing. Example: edges 100 and 250 with nearness 3 match x from 97 to 103 as column 0.
    /// </summary>
    public int FindColumnNear(double x, int nearness)
    {
        int colIndex = -1;
        if (x >= 0)
        {
            double totalColWidth = 0;
            for (int i = 0; i <= columns.Count - 1; i++)
            {
                totalColWidth += columns[i].GetWidth();
                if (NumberUtil.IsBetween(x, totalColWidth - nearness, totalColWidth + nearness, true, true))
                {
                    colIndex = i;
                    break;
                }
            }
        }

        return colIndex;
    }

    /// <summary>
    /// Resize handles exist only in the header. Pointer X is converted to content space with the
    /// horizontal offset.
    /// </summary>
    private int GetResizeColumnAtPoint(Point pt)
    {
        if (!IsInHeader(pt))
        {
            return -1;
        }
        return FindColumnNear(pt.X + HorizontalOffset, 3);
    }

    /// <summary>
    /// Unlike rendering, this passes false, so a header click right of the last column gives -1 and
    /// does not sort.
    /// </summary>
    private int GetHeaderColumnAtPoint(Point pt)
    {
        if (!IsInHeader(pt))
        {
            return -1;
        }
        return GetColumnIndexAtOffset(pt.X + HorizontalOffset, false);
    }

    /// <summary>
    /// Both ends are inclusive, so the pixel row at exactly the header height still counts as
    /// header.
    /// </summary>
    private bool IsInHeader(Point pt)
    {
        return NumberUtil.IsBetween(pt.Y, 0, GetVisibleHeaderHeight(), true, true);
    }

    /// <summary>
    /// Maps a viewport y to a row index, rejecting or clamping rows outside the visible range.
    /// </summary>
    private int GetHitRowIndex(double y, bool clampToVisible)
    {
        // Example: y 45, offset 0, header 20, rows 20 give Math.Ceiling(1.25) - 1 = 1. At y = 40
        // the result is exactly 1, so the index is 0 and a row boundary belongs to the upper row.
        int rowIndex = (int)Math.Ceiling((y + VerticalOffset - GetVisibleHeaderHeight()) / GetRowHeight()) - 1;

        // Points in the header or below the last row fall outside the range and become -1 unless
        // clampToVisible pins them.
        if (rowIndex < firstRowIndex)
        {
            rowIndex = clampToVisible ? firstRowIndex : -1;
        }
        if (rowIndex > lastRowIndex)
        {
            rowIndex = clampToVisible ? lastRowIndex : -1;
        }

        return rowIndex;
    }

    /// <summary>
    /// Maps a viewport x to an image slot from the content-space x divided by imageSize, with no
    /// row or column check. Example: imageSize 16 and x 20 at offset 0 give Math.Ceiling(1.25) - 1
    /// = 1.
    /// </summary>
    private int GetImageIndexAt(double x)
    {
        if (GetImageCount() > 0)
        {
            int imageIndex = (int)Math.Ceiling((x + HorizontalOffset) / GetImageSize()) - 1;
            if (NumberUtil.IsBetween(imageIndex, 0, GetImageCount() - 1, true, true))
            {
                return imageIndex;
            }
        }

        return -1;
    }

    /// <summary>
    /// Spans the full content width at the top of the viewport, since the header does not scroll
    /// vertically.
    /// </summary>
    private Rect GetHeaderBounds()
    {
        return new Rect(0, 0, extentSize.Width, GetVisibleHeaderHeight());
    }

    /// <summary>
    /// Row rectangle in viewport space. Example: row 5 with rows 20, header 20 and offset 60 has
    /// top 100 + 20 - 60 = 60.
    /// </summary>
    private Rect GetRowBounds(int rowIndex)
    {
        double top = rowIndex * GetRowHeight() + GetVisibleHeaderHeight() - VerticalOffset;

        return new Rect(0, top, extentSize.Width, GetRowHeight());
    }

    /// <summary>
    /// Insetting by half a pixel centres the 1-pixel dashed stroke on whole device pixels inside
    /// the row.
    /// </summary>
    private Rect GetFocusBounds(Rect rc)
    {
        Rect rcFocus = rc;
        rcFocus.Inflate(-0.5, -0.5);
        return rcFocus;
    }
    #endregion

    #region Color-related properties
    public Color GetBackgroundColor()
    {
        return backgroundColor;
    }

    /// <summary>
    /// Each colour setter rebuilds its brush and freezes it; frozen brushes are immutable, so WPF
    /// skips change tracking for them. A redraw is not requested.
    /// </summary>
    public void SetBackgroundColor(Color value)
    {
        backgroundColor = value;
        backBrush = new SolidColorBrush(backgroundColor);
        backBrush.Freeze();
    }

    public Color GetTextColor()
    {
        return textColor;
    }

    public void SetTextColor(Color value)
    {
        textColor = value;
        foreBrush = new SolidColorBrush(textColor);
        foreBrush.Freeze();
    }

    public Color GetFocusedRowColor()
    {
        return focusedRowColor;
    }

    public void SetFocusedRowColor(Color value)
    {
        focusedRowColor = value;
        focusedRowBrush = new SolidColorBrush(focusedRowColor);
        focusedRowBrush.Freeze();
    }

    public Color GetInactiveSelectionColor()
    {
        return inactiveSelectionColor;
    }

    public void SetInactiveSelectionColor(Color value)
    {
        inactiveSelectionColor = value;
        inactiveSelectionBrush = new SolidColorBrush(inactiveSelectionColor);
        inactiveSelectionBrush.Freeze();
    }

    public Color GetSelectedTextColor()
    {
        return selectedTextColor;
    }

    public void SetSelectedTextColor(Color value)
    {
        selectedTextColor = value;
        selectedForeBrush = new SolidColorBrush(selectedTextColor);
        selectedForeBrush.Freeze();
    }

    public Color GetRowLineColor()
    {
        return rowLineColor;
    }

    public void SetRowLineColor(Color value)
    {
        rowLineColor = value;
        rowLineBrush = new SolidColorBrush(rowLineColor);
        rowLineBrush.Freeze();
        // The row divider pen is rebuilt with its brush so both follow the colour.
        rowSeparatorPen = new Pen(rowLineBrush, 1);
        rowSeparatorPen.Freeze();
    }

    public Color GetColumnLineColor()
    {
        return columnLineColor;
    }

    public void SetColumnLineColor(Color value)
    {
        columnLineColor = value;
        columnLineBrush = new SolidColorBrush(columnLineColor);
        columnLineBrush.Freeze();
        columnLinePen = new Pen(columnLineBrush, 1);
        columnLinePen.Freeze();
    }

    public Color GetHeaderBackgroundColor()
    {
        return headerBackgroundColor;
    }

    public void SetHeaderBackgroundColor(Color value)
    {
        headerBackgroundColor = value;
        columnHeaderBackBrush = new SolidColorBrush(headerBackgroundColor);
        columnHeaderBackBrush.Freeze();
    }

    public Color GetHeaderTextColor()
    {
        return headerTextColor;
    }

    public void SetHeaderTextColor(Color value)
    {
        headerTextColor = value;
        columnHeaderForeBrush = new SolidColorBrush(headerTextColor);
        columnHeaderForeBrush.Freeze();
    }

    /// <summary>
    /// Built on first use from a resource and cached, so later resource changes are not picked up.
    /// FindResource throws if the key is missing.
    /// </summary>
    public Pen GetFocusDashPen()
    {
        if (focusRectPen == null)
        {
            focusRectPen = new Pen((Brush)this.FindResource("DataGridRow.KeyboardFocusPen"), 1);
            focusRectPen.DashCap = PenLineCap.Square;
            // Dashes of 2 followed by gaps of 2, in units of the pen thickness.
            focusRectPen.DashStyle = new DashStyle(new DoubleCollection { 2, 2 }, 0);
            focusRectPen.Freeze();
        }

        return focusRectPen;
    }
    #endregion

    /// <summary>
    /// Loads every colour from the resource dictionary and builds the typeface; each lookup throws
    /// if its key is missing.
    /// </summary>
    private void InitializeTheme()
    {
        // This Background is the control's own property; OnRender paints with backBrush set on the
        // next line, so both take effect.
        this.Background = (Brush)FindResource("DataGridControlBackground");
        SetBackgroundColor((Color)FindResource("DataGridRow.Background.Static"));
        SetTextColor((Color)FindResource("DataGridRow.Foreground.Static"));
        SetFocusedRowColor((Color)FindResource("DataGridRow.Background.Selected"));
        // Selected text starts with the same colour as normal text; SetSelectedTextColor can
        // change it later.
        SetSelectedTextColor(GetTextColor());
        SetInactiveSelectionColor((Color)FindResource("DataGridRow.Background.SelectedInactive"));
        SetRowLineColor((Color)FindResource("DataGridRow.RowSeparator"));
        SetHeaderBackgroundColor((Color)FindResource("DataGridColumnHeader.Background"));
        SetHeaderTextColor((Color)FindResource("DataGridRow.Foreground.Static"));
        SetColumnLineColor((Color)FindResource("DataGridColumnHeader.VerticalSeparator"));
        sortArrowBrush = (Brush)FindResource("MorphColorDodgerBlue");
        // The typeface is made once here, so a later SetFontFamily does not change how text is
        // drawn.
        fontFace = new Typeface(GetFontFamily());
    }

    /// <summary>
    /// Chooses tooltip content for the image, header or cell under the pointer, and rebuilds it
    /// only when that target changes.
    /// </summary>
    private void ShowToolTip(Point mouseLoc)
    {
        int hitRowIndex = GetHitRowIndex(mouseLoc.Y, GetExtendOnClick());
        int hitColumnIndex = GetColumnIndexAtOffset(mouseLoc.X + HorizontalOffset, false);
        int imageHitIndex = GetImageIndexAt(mouseLoc.X);

        // Repeated moves within the same target return here, so the tooltip is neither reopened
        // nor recomputed.
        if ((lastToolTipRow == hitRowIndex) && (lastToolTipColumn == hitColumnIndex) &&
            (lastToolTipImage == imageHitIndex))
        {
            return;
        }
        // Closed before the cache update, so a move to a target without a tooltip leaves nothing
        // open.
        toolTip.IsOpen = false;

        lastToolTipRow = hitRowIndex;
        lastToolTipColumn = hitColumnIndex;
        lastToolTipImage = imageHitIndex;

        // Points right of the last column show no tooltip.
        if (lastToolTipColumn == -1)
        {
            return;
        }

        // Image tooltips need a row, an image slot and a tooltip provider, and appear only when
        // that slot actually holds an image.
        if (lastToolTipRow > -1 && imageHitIndex > -1 && GetTooltipProvider() != null)
        {
            ImageSource imageSource = null;

            if (GetImageProvider() != null)
            {
                ImageSource[] images = GetImageProvider().Invoke(hitRowIndex);

                // When the provider returns null or an empty array, no image tooltip is shown.
                if (!CollectionUtil.IsListNullOrEmpty(images))
                {
                    imageSource = images[imageHitIndex];
                }
            }
            else
            {
                imageSource = GetRowPropertyValue(hitRowIndex, GetImageKeys()[imageHitIndex]) as ImageSource;
            }

            // A hit on an empty slot, or provider text that is empty, falls through and shows
            // nothing.
            if (imageSource != null)
            {
                string toolTipText = GetTooltipProvider().Invoke(hitRowIndex, imageHitIndex);

                if (!string.IsNullOrEmpty(toolTipText))
                {
                    toolTip.Content = toolTipText;
                    toolTip.IsOpen = true;
                    return;
                }
            }
        }
        else if (lastToolTipRow == -1)
        {
            // Row -1 covers the header and, without extendOnClick, empty space below the last row
            // too, so both show the header tooltip.
            string text = WpfHelpers.AbbreviateFirstLines(columns[lastToolTipColumn].GetHeader());

            if (!string.IsNullOrEmpty(text))
            {
                toolTip.Content = text;
                toolTip.IsOpen = true;
                return;
            }

            // The header indent is 16 with a sort arrow and 4 without. The full header is shown
            // only when its bold width exceeds what remains.
            double indent = !columns[lastToolTipColumn].GetSortDirection().HasValue ? 4 : 16;
            double availableWidth = columns[lastToolTipColumn].GetWidth() - indent;

            if (WpfUtil.FormatText(columns[lastToolTipColumn].GetHeader(), GetFontFamily(), GetFontSize(), true, columnHeaderForeBrush).Width > availableWidth)
            {
                toolTip.Content = columns[lastToolTipColumn].GetHeader();
                toolTip.IsOpen = true;
                return;
            }
        }
        else
        {
            // For a cell, AbbreviateFirstLines text is shown when present. Otherwise the text is
            // shown only when it is wider than the column minus 4 and the image strip in column 0.
            string text = GetTextForCell(hitRowIndex, hitColumnIndex);
            if (!string.IsNullOrEmpty(text))
            {
                string abbreviatedText = WpfHelpers.AbbreviateFirstLines(text);
                if (!string.IsNullOrEmpty(abbreviatedText))
                {
                    toolTip.Content = abbreviatedText;
                    toolTip.IsOpen = true;
                    return;
                }

                double availableWidth = columns[lastToolTipColumn].GetWidth() - 4;
                if (hitColumnIndex == 0)
                {
                    double stepIn = GetImageCount() * GetImageSize() + GetCellPadding() + GetImageGap();
                    availableWidth -= stepIn;
                }

                if (WpfUtil.FormatText(text, GetFontFamily(), GetFontSize(), false, foreBrush).Width > availableWidth)
                {
                    // Long cell text is shortened to 150 characters with an ellipsis before being
                    // shown.
                    toolTip.Content = StringUtil.AbbreviateWithEllipsis(text, 150);
                    toolTip.IsOpen = true;
                }
            }
        }
    }

    /// <summary>
    /// Used on unload and mouse leave.
    /// </summary>
    protected void HideTooltip()
    {
        if (toolTip != null)
        {
            toolTip.IsOpen = false;
        }
    }

    /// <summary>
    /// The limit is static, so setting it changes text truncation in every instance.
    /// </summary>
    public static int GetMaxTextLength()
    {
        return maxTextLength;
    }

    public static void SetMaxTextLength(int value)
    {
        maxTextLength = value;
    }

    /// <summary>
    /// Any scroll change reported by the ScrollOwner repaints, since drawing depends on the
    /// offsets.
    /// </summary>
    void OnScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        RedrawVisual();
    }
}
