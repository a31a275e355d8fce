/*
 * Draws a scrollable grid of rows and columns straight onto the canvas in OnRender, without
 * hosting child elements, and implements IScrollInfo so that an enclosing ScrollViewer drives its
 * offsets. Cell text, brushes, highlights and tree markers come from delegates set by the host,
 * and other delegates report resizing, cursor and selection changes, clicks, drags and tree
 * toggles back to it. UpdateLayoutState turns the row count, the column widths, the row height and
 * the offset into a cached extent and a visible row and column range, and OnRender and the hit
 * tests read those cached values. The mouse and keyboard handlers move a cursor cell, where row -1
 * means the header, and a sorted set of selected column indexes. After each change they repaint
 * and raise the matching callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using App.Controls;
using Morph.CSContracts.Util;
using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;

internal sealed partial class GridCanvas : Canvas, IScrollInfo
{
    #region Fields

    /// <summary>
    /// Stores the specified default font family
    /// </summary>
    private string mDefaultFontFamily = ResourceStrings.GetString(1641166518);

    /// <summary>
    /// Stores the specified default font size
    /// </summary>
    private int mDefaultFontSize = 11;

    /// <summary>
    /// Allows the row cursor to be moved off the rows onto the column header
    /// </summary>
    private bool mAllowDeselect;

    /// <summary>
    /// Allows the selected columns to be dragged
    /// </summary>
    private bool mAllowDrag;

    private bool mShowColumnHeaders;

    /// <summary>
    /// Stores the specified drag drop pixel offset
    /// </summary>
    private int mDragThreshold = 2;

    /// <summary>
    /// Indicates that the row numbers will be shown
    /// </summary>
    private bool mShowRowNumbers;

    /// <summary>
    /// Indicates that a dotted focus rectangle is drawn around the cursor cell
    /// </summary>
    private bool mShowCellFocus;

    /// <summary>
    /// When true, OnRender draws a one-pixel line along the left and top edges and moves the header
    /// and row-number corner backgrounds down one pixel so that line stays visible.
    /// </summary>
    private bool mShowRowBorders;

    /// <summary>
    /// Indicates that the first column shows a tree toggle
    /// </summary>
    private bool mShowTreeToggle;

    /// <summary>
    /// Indicates that the column headers show a hover button
    /// </summary>
    private bool mHoverButtons;

    /// <summary>
    /// Stores the number pixels of the scroll offset
    /// </summary>
    private Point mOffset = new Point(0, 0);

    /// <summary>
    /// Stores the extent size
    /// </summary>
    private Size mExtent = new Size(0, 0);

    /// <summary>
    /// Stores the specified viewport size
    /// </summary>
    private Size mViewport = new Size(0, 0);

    /// <summary>
    /// Column definitions in display order. An index into this collection is the column index
    /// passed to every provider and callback, and the Width values are summed to build the
    /// horizontal extent and each column offset.
    /// </summary>
    private ColumnCollection mColumns;

    /// <summary>
    /// Pixel height of every data row and also of the header, because GetHeaderHeight returns it.
    /// The constructor sets it to the font size plus 8, e.g. 11 + 8 = 19, and all vertical geometry
    /// multiplies a row index by it.
    /// </summary>
    private double mRowHeight;

    /// <summary>
    /// Stores the width of the row number column
    /// </summary>
    private double mCounterWidth;

    /// <summary>
    /// Number of data rows. Cell contents are not stored here; they are requested from the text
    /// provider only for the rows inside the visible range.
    /// </summary>
    private int mRowCount;

    /// <summary>
    /// Called with (column, row) for each visible cell, for tooltips and for auto sizing. The tuple
    /// holds the text, the alignment, the background brush and the foreground brush, and a null
    /// brush falls back to the theme brush.
    /// </summary>
    private Func<int, int, Tuple<string, TextAlignment, Brush, Brush>> mCellTextProvider;
    /// <summary>
    /// Its result for a cell is passed to FormatCellText as the emphasize flag.
    /// </summary>
    private Func<int, int, bool> mCellHighlightProvider;
    /// <summary>
    /// When set, its result for a column replaces the normal, active or selected header text brush
    /// that would otherwise be chosen.
    /// </summary>
    private Func<int, Brush> mHeaderBrushProvider;
    /// <summary>
    /// Receives (column, width) on every mouse move of a border drag, and from AutoSizeColumn
    /// whenever it changes a width.
    /// </summary>
    private Action<int, int> mOnColumnResizing;
    /// <summary>
    /// Receives (column, final width) when a border drag ends on mouse up, or after a double click
    /// auto sizes a column.
    /// </summary>
    private Action<int, int> mOnColumnResized;
    /// <summary>
    /// Asked with (column, row) of the target cell in OnPreviewMouseDown; a false result marks the
    /// event handled, so the click never reaches OnMouseDown and the cursor stays put.
    /// </summary>
    private Func<int, int, bool> mCanChangeSelection;
    /// <summary>
    /// Raised after the cursor row or column changes through the mouse, the keyboard or SetCursor.
    /// </summary>
    private Action mOnActiveCellChanged;
    /// <summary>
    /// Raised after the set of selected columns changes.
    /// </summary>
    private Action mOnSelectionSetChanged;
    /// <summary>
    /// Receives the header column that was pressed on mouse down; it fires on left mouse up, unless
    /// that mouse up ended a resize or opened the header menu from a hover button.
    /// </summary>
    private Action<int> mOnHeaderClicked;
    /// <summary>
    /// Receives the cursor column when a double click lands while the cursor is on the header and
    /// the pointer is not over a hover button.
    /// </summary>
    private Action<int> mOnHeaderDoubleClicked;
    /// <summary>
    /// Invoked on every mouse down that lands on a data cell, and on Space without Control while
    /// the cursor is on a data cell.
    /// </summary>
    private Action mOnCellActivated;
    /// <summary>
    /// Fallback for a left double click that is neither on a column border nor on a header with a
    /// header double-click handler.
    /// </summary>
    private Action mOnBackgroundDoubleClicked;
    /// <summary>
    /// Receives the selected column indexes when a drag starts; each returned item is added to the
    /// drag data, a Tuple&lt;string, object&gt; under its string format and anything else under its
    /// own type.
    /// </summary>
    private Func<List<int>, IEnumerable> mDragDataProvider;
    private Action<List<DataGridColumn>, int> mColumnDropHandler;
    /// <summary>
    /// Called just before DragDrop.DoDragDrop; that call does not return until the drop ends, so
    /// the completed callback below always runs after the drop has finished.
    /// </summary>
    private Action mOnDragStarting;
    private Action mOnDragCompleted;
    /// <summary>
    /// Asked per row while drawing the tree toggle; true adds the filled inner marker inside the
    /// toggle box.
    /// </summary>
    private Func<int, bool> mChildIndicatorProvider;
    /// <summary>
    /// Receives the cursor row when a mouse down lands inside the toggle box of the first column.
    /// </summary>
    private Action<int> mOnTreeToggleClicked;
    /// <summary>
    /// Called for each visible cell after its background and before its text, so it paints over the
    /// background and under the text and focus rectangle.
    /// </summary>
    private Action<DrawingContext, int, int, Rect> mCellRenderer;

    /// <summary>
    /// Cursor position; a row of -1 puts the cursor on the column header, a column of -1 means no
    /// column, and (-1, -1) means no cursor at all.
    /// </summary>
    private int mCursorRow;
    private int mCursorColumn;

    /// <summary>
    /// Stores the selected indexes that are highlighted
    /// </summary>
    private SortedSet<int> mSelectedColumns;

    #region Column Resizing

    /// <summary>
    /// Stores the specified column number being resized
    /// </summary>
    private int mColumnResizing = -1;

    /// <summary>
    /// Stores the specified width of the column being resized
    /// </summary>
    private double mColumnResizeWidth;

    /// <summary>
    /// Stores the specified x position where the resize started
    /// </summary>
    private double mColumnResizeStartX;

    #endregion

    /// <summary>
    /// Stores the header column pressed by the mouse
    /// </summary>
    private int mHeaderPressed = -1;

    /// <summary>
    /// Stores the anchor of a range selection
    /// </summary>
    private int mLastColumnSelected = -1;

    /// <summary>
    /// Opened on right mouse up while the cursor is on a data cell.
    /// </summary>
    private ContextMenu mCellContextMenu;
    /// <summary>
    /// Opened on right mouse up while the cursor is on the header, or on left mouse up over a hover
    /// button; its Closed event recomputes the hover state.
    /// </summary>
    private ContextMenu mHeaderContextMenu;

    /// <summary>
    /// Stores the text shown when there are no columns
    /// </summary>
    private string mEmptyText = ResourceStrings.GetString(1641164098);

    /// <summary>
    /// Stores the specified number of visible rows
    /// </summary>
    private int mRowsVisible;

    /// <summary>
    /// Stores the specified number of visible columns
    /// </summary>
    private int mColumnsVisible;

    /// <summary>
    /// Stores the specified row visible index -- top
    /// </summary>
    private int mRowsVisibleBegin;

    /// <summary>
    /// Stores the specified row visible index -- bottom
    /// </summary>
    private int mRowsVisibleEnd;

    /// <summary>
    /// Stores the specified column visible index -- left
    /// </summary>
    private int mColumnsVisibleIndexStart;

    /// <summary>
    /// Stores the specified column visible index -- right
    /// </summary>
    private int mColumnsVisibleIndexEnd;

    /// <summary>
    /// Stores the mouse position where a drag may start
    /// </summary>
    private Point? mMousePointLastDragDrop;

    /// <summary>
    /// Owning grid control; here it is only passed to the ColumnCollection constructor.
    /// </summary>
    private DataGridControl mDataGrid;

    /// <summary>
    /// Scroll timer
    /// </summary>
    private DispatcherTimer mScrollTimer;

    /// <summary>
    /// Scroll timer delta
    /// </summary>
    private int mScrollTimerDelta;

    /// <summary>
    /// Stores the header column the mouse is currently over
    /// </summary>
    private int mHeaderMouseOver = -1;

    /// <summary>
    /// Indicates that the mouse is over the hover button of a header
    /// </summary>
    private bool mIsHoverButtonOver;

    /// <summary>
    /// Indicates if ScrollViewer CanVerticallyScroll is enabled
    /// </summary>
    private bool mCanVerticallyScroll;

    /// <summary>
    /// Indicates if ScrollViewer CanHorizontallyScroll is enabled
    /// </summary>
    private bool mCanHorizontallyScroll;

    /// <summary>
    /// Specifies the ScrollViewer in a template
    /// </summary>
    private ScrollViewer mScrollOwner;

    /// <summary>
    /// Each color field is paired with a frozen brush that its setter rebuilds; the cursor and
    /// selected cell colors are compared with Transparent to decide whether the provider background
    /// is used instead.
    /// </summary>
    private Color mColorBackground;
    private Color mColorRangeSelection;
    private Color mColorText;
    private Color mColorHeaderText;
    private Color mColorRowBackground;
    private Color mColorLine;
    private Color mColorHoverButton;
    private Color mColorIcon;
    private Color mColorActiveHeader;
    private Color mColorSelectedHeader;
    private Color mColorCursorCell;
    private Color mColorSelectedCell;
    private Color mColorActiveHeaderText;
    private Color mColorCursorCellText;

    /// <summary>
    /// Brushes are frozen when created, which WPF requires before a Freezable can be shared freely
    /// and which removes change tracking during rendering.
    /// </summary>
    private Brush mColorBackgroundBrush;
    private Brush mColorRangeSelectionBrush;
    private Brush mColorTextBrush;
    private Brush mColorHeaderTextBrush;
    private Brush mColorRowBackgroundBrush;
    private Brush mColorLineBrush;
    private Brush mColorHoverButtonBrush;
    private Brush mColorIconBrush;
    private Brush mColorActiveHeaderBrush;
    private Brush mColorSelectedHeaderBrush;
    private Brush mColorCursorCellBrush;
    private Brush mColorSelectedCellBrush;
    private Brush mColorActiveHeaderTextBrush;
    private Brush mColorCursorCellTextBrush;

    /// <summary>
    /// Stores the dotted focus rectangle pen
    /// </summary>
    private Pen mFocusRectPen;

    /// <summary>
    /// Stores the specified data grid line pen
    /// </summary>
    private Pen mLinePen;

    /// <summary>
    /// Stores the specified icon pen
    /// </summary>
    private Pen mIconPen;

    /// <summary>
    /// Stores the specified default font typeface
    /// </summary>
    private Typeface mDefaultTypeface;

    /// <summary>
    /// Stores the image of the header hover button
    /// </summary>
    public Lazy<ImageSource> hoverImage = new Lazy<ImageSource>(CreateHoverImage);

    /// <summary>
    /// Created on first use; drawn filled, three pixels right of and below the toggle outline, for
    /// rows whose child indicator returns true. It is cloned before each draw because a transform
    /// is set on it.
    /// </summary>
    public Lazy<Geometry> expandedToggleGeometry = new Lazy<Geometry>(CreateExpandedToggleGeometry);

    /// <summary>
    /// Created on first use; the outline drawn with the icon pen at the left of each row in the
    /// first column when tree toggles are shown. Each draw clones it, because a per-row transform
    /// is assigned.
    /// </summary>
    public Lazy<Geometry> treeToggleGeometry = new Lazy<Geometry>(CreateTreeToggleGeometry);

    /// <summary>
    /// Stores the Cell Tooltip
    /// </summary>
    private ToolTip mCellToolTip = new ToolTip() { Placement = PlacementMode.Mouse };

    /// <summary>
    /// Cell last examined by UpdateToolTip; the tooltip is closed and rebuilt only when the pointer
    /// moves to a different (row, column) pair.
    /// </summary>
    private int mLastToolTipRow = -1;
    private int mLastToolTipColumn = -1;

    /// <summary>
    /// At most one resize marker exists; ShowResizeAdorner does nothing while this is set, and
    /// RemoveResizeAdorner takes it off the adorner layer and clears it.
    /// </summary>
    private ColumnResizeAdorner mResizeAdorner;

    /// <summary>
    /// Stores the height of a line of text in the default font
    /// </summary>
    public static double textLineHeight;

    /// <summary>
    /// Stores the number of characters per 1000 pixels used to limit the text length
    /// </summary>
    private static int sTextWidthFactor = 1000;

    #endregion

    #region Constructors

    public GridCanvas(DataGridControl dataGrid)
    {
        // Must be set before the column collection is created, because the collection receives the
        // grid.
        mDataGrid = dataGrid;
        mColumns = new ColumnCollection(mDataGrid);
        // The row height follows the font size in effect at construction, e.g. 11 + 8 = 19 pixels.
        mRowHeight = GetFontSize() + 8;
        // Builds every brush and pen from theme resources now, so the first OnRender never meets a
        // null brush.
        ApplyThemeColors();
        // Focusable lets OnMouseDown call Focus and receive key events; the default focus visual
        // is removed because the cursor cell draws its own dotted rectangle.
        this.Focusable = true;
        FocusVisualStyle = null;
        // Pixel snapping and layout rounding keep the one-pixel grid lines, drawn at half-pixel
        // coordinates, on exactly one device pixel.
        SnapsToDevicePixels = true;
        UseLayoutRounding = true;
        TextOptions.SetTextRenderingMode(this, TextRenderingMode.Auto);
        TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);
        TextOptions.SetTextHintingMode(this, TextHintingMode.Fixed); 
        // Starts with no cursor and an empty selection; a SortedSet keeps selected indexes
        // ascending, so drag data lists columns left to right.
        SetCursorRow(-1);
        SetCursorColumn(-1);
        SetSelectedColumns(new SortedSet<int>());
        // ScrollOwner is only available after the canvas is placed in a ScrollViewer, so the
        // scroll hook waits for Loaded.
        this.Loaded += OnLoaded;
        // Ticks every 100 ms; each tick shifts the horizontal offset by 10 pixels per unit of
        // mScrollTimerDelta.
        mScrollTimer = new DispatcherTimer()
        { 
            Interval = new TimeSpan(0, 0, 0, 0, 100)
        };

        // Mouse up and drag leave stop this timer.
        mScrollTimer.Tick += OnScrollTimerTick;
    }

    static GridCanvas()
    {
        // Measures, once for all instances, how many characters of the default font at size 11 fit
        // in 1000 pixels; FormatCellText uses that ratio to cut long text before formatting it.
        SetTextWidthFactor(CountFittingChars(ResourceStrings.GetString(1641166518), 11, new SolidColorBrush(Colors.Black)));
        // Shared line height used to centre text vertically in rows and headers, e.g. (19 - 14) /
        // 2 = 2.5 pixels from the row top.
        textLineHeight = GetLineHeight(ResourceStrings.GetString(1641166518), 11);
    }

    #endregion

    #region Properties (Getter & Setter)

    public string GetFontFamilyName()
    {
        return mDefaultFontFamily;
    }

    public void SetFontFamilyName(string fontFamilyName)
    {
        mDefaultFontFamily = fontFamilyName;
    }

    public int GetFontSize()
    {
        return mDefaultFontSize;
    }

    public void SetFontSize(int fontSize)
    {
        mDefaultFontSize = fontSize;
    }

    public bool GetAllowDeselect()
    {
        return mAllowDeselect;
    }

    public void SetAllowDeselect(bool allowDeselect)
    {
        mAllowDeselect = allowDeselect;
    }

    public bool GetAllowDrag()
    {
        return mAllowDrag;
    }

    public void SetAllowDrag(bool allowDrag)
    {
        mAllowDrag = allowDrag;
    }

    public bool GetShowColumnHeaders()
    {
        return mShowColumnHeaders;
    }

    public void SetShowColumnHeaders(bool showColumnHeaders)
    {
        mShowColumnHeaders = showColumnHeaders;
    }

    public int GetDragThreshold()
    {
        return mDragThreshold;
    }

    public void SetDragThreshold(int dragThreshold)
    {
        mDragThreshold = dragThreshold;
    }

    public bool GetShowRowNumbers()
    {
        return mShowRowNumbers;
    }

    /// <summary>
    /// mCounterWidth is only recomputed in UpdateExtent, so the strip appears or disappears at the
    /// next layout update, such as RefreshView.
    /// </summary>
    public void SetShowRowNumbers(bool showRowNumbers)
    {
        mShowRowNumbers = showRowNumbers;
    }

    public bool GetShowCellFocus()
    {
        return mShowCellFocus;
    }

    public void SetShowCellFocus(bool showCellFocus)
    {
        mShowCellFocus = showCellFocus;
    }

    public bool GetShowRowBorders()
    {
        return mShowRowBorders;
    }

    public void SetShowRowBorders(bool showRowBorders)
    {
        mShowRowBorders = showRowBorders;
    }

    public bool GetShowTreeToggle()
    {
        return mShowTreeToggle;
    }

    public void SetShowTreeToggle(bool showTreeToggle)
    {
        mShowTreeToggle = showTreeToggle;
    }

    public bool GetHoverButtons()
    {
        return mHoverButtons;
    }

    public void SetHoverButtons(bool hoverButtons)
    {
        mHoverButtons = hoverButtons;
    }

    /// <summary>
    /// Stores the specified query for a cell value: text, alignment, background and foreground
    /// </summary>
    public Func<int, int, Tuple<string, TextAlignment, Brush, Brush>> GetCellTextProvider()
    {
        // Null means cells are drawn as empty text with theme brushes.
        return mCellTextProvider;
    }

    public void SetCellTextProvider(Func<int, int, Tuple<string, TextAlignment, Brush, Brush>> provider)
    {
        mCellTextProvider = provider;
    }

    public Func<int, int, bool> GetCellHighlightProvider()
    {
        return mCellHighlightProvider;
    }

    public void SetCellHighlightProvider(Func<int, int, bool> provider)
    {
        mCellHighlightProvider = provider;
    }

    public Func<int, Brush> GetHeaderBrushProvider()
    {
        return mHeaderBrushProvider;
    }

    public void SetHeaderBrushProvider(Func<int, Brush> provider)
    {
        mHeaderBrushProvider = provider;
    }

    public Action<int, int> GetOnColumnResizing()
    {
        return mOnColumnResizing;
    }

    public void SetOnColumnResizing(Action<int, int> action)
    {
        mOnColumnResizing = action;
    }

    public Action<int, int> GetOnColumnResized()
    {
        return mOnColumnResized;
    }

    public void SetOnColumnResized(Action<int, int> action)
    {
        mOnColumnResized = action;
    }

    public Func<int, int, bool> GetCanChangeSelection()
    {
        return mCanChangeSelection;
    }

    public void SetCanChangeSelection(Func<int, int, bool> query)
    {
        mCanChangeSelection = query;
    }

    public Action GetOnActiveCellChanged()
    {
        return mOnActiveCellChanged;
    }

    public void SetOnActiveCellChanged(Action action)
    {
        mOnActiveCellChanged = action;
    }

    public Action GetOnSelectionSetChanged()
    {
        return mOnSelectionSetChanged;
    }

    public void SetOnSelectionSetChanged(Action action)
    {
        mOnSelectionSetChanged = action;
    }

    public Action<int> GetOnHeaderClicked()
    {
        return mOnHeaderClicked;
    }

    public void SetOnHeaderClicked(Action<int> action)
    {
        mOnHeaderClicked = action;
    }

    public Action<int> GetOnHeaderDoubleClicked()
    {
        return mOnHeaderDoubleClicked;
    }

    public void SetOnHeaderDoubleClicked(Action<int> action)
    {
        mOnHeaderDoubleClicked = action;
    }

    public Action GetOnCellActivated()
    {
        return mOnCellActivated;
    }

    public void SetOnCellActivated(Action action)
    {
        mOnCellActivated = action;
    }

    public Action GetOnBackgroundDoubleClicked()
    {
        return mOnBackgroundDoubleClicked;
    }

    public void SetOnBackgroundDoubleClicked(Action action)
    {
        mOnBackgroundDoubleClicked = action;
    }

    /// <summary>
    /// Stores the specified enumeration of data, this data object will be added to the 
    /// drag drop event
    /// </summary>
    public Func<List<int>, IEnumerable> GetDragDataProvider()
    {
        // Null means the drag data holds only the list of selected column objects.
        return mDragDataProvider;
    }

    public void SetDragDataProvider(Func<List<int>, IEnumerable> provider)
    {
        mDragDataProvider = provider;
    }

    public Action<List<DataGridColumn>, int> GetColumnDropHandler()
    {
        return mColumnDropHandler;
    }

    public void SetColumnDropHandler(Action<List<DataGridColumn>, int> handler)
    {
        mColumnDropHandler = handler;
    }

    public Action GetOnDragStarting()
    {
        return mOnDragStarting;
    }

    public void SetOnDragStarting(Action action)
    {
        mOnDragStarting = action;
    }

    public Action GetOnDragCompleted()
    {
        return mOnDragCompleted;
    }

    public void SetOnDragCompleted(Action action)
    {
        mOnDragCompleted = action;
    }

    public Func<int, bool> GetChildIndicatorProvider()
    {
        return mChildIndicatorProvider;
    }

    public void SetChildIndicatorProvider(Func<int, bool> provider)
    {
        mChildIndicatorProvider = provider;
    }

    public Action<int> GetOnTreeToggleClicked()
    {
        return mOnTreeToggleClicked;
    }

    public void SetOnTreeToggleClicked(Action<int> action)
    {
        mOnTreeToggleClicked = action;
    }

    /// <summary>
    /// Stores the specified render background action - before rendering text and graphics
    /// DrawingContext, column, row, Rect
    /// </summary>
    public Action<DrawingContext, int, int, Rect> GetCellRenderer()
    {
        // Invoked for every visible cell, whether or not it is the cursor cell or in a selected
        // column.
        return mCellRenderer;
    }

    public void SetCellRenderer(Action<DrawingContext, int, int, Rect> renderer)
    {
        mCellRenderer = renderer;
    }

    public int GetCursorRow()
    {
        return mCursorRow;
    }

    public void SetCursorRow(int row)
    {
        // Only stores the row; SetCursor is the variant that checks ranges, updates the selection,
        // scrolls and raises callbacks.
        mCursorRow = row;
    }

    public int GetCursorColumn()
    {
        return mCursorColumn;
    }

    public void SetCursorColumn(int column)
    {
        mCursorColumn = column;
    }

    /// <summary>
    /// Stores the specified selected indexes
    /// </summary>
    public SortedSet<int> GetSelectedColumns()
    {
        return mSelectedColumns;
    }

    public void SetSelectedColumns(SortedSet<int> selectedColumns)
    {
        // The set is replaced, not copied, so the caller's instance is the one that mouse and key
        // handlers modify afterwards.
        mSelectedColumns = selectedColumns;
    }

    public ContextMenu GetCellContextMenu()
    {
        return mCellContextMenu;
    }

    public void SetCellContextMenu(ContextMenu contextMenu)
    {
        mCellContextMenu = contextMenu;
    }

    public string GetEmptyText()
    {
        return mEmptyText;
    }

    public void SetEmptyText(string emptyText)
    {
        mEmptyText = emptyText;
    }

    public ContextMenu GetHeaderContextMenu()
    {
        return mHeaderContextMenu;
    }

    public void SetHeaderContextMenu(ContextMenu contextMenu)
    {
        mHeaderContextMenu = contextMenu;
        // After the menu closes, the hover highlight is recomputed from the current pointer
        // position.
        mHeaderContextMenu.Closed += OnHeaderContextMenuClosed;
    }

    public ColumnCollection GetColumns()
    {
        return mColumns;
    }

    public void SetColumns(ColumnCollection columns)
    {
        // Recomputes extent and visible range at once but does not repaint; callers use
        // RefreshView for that.
        mColumns = columns;
        UpdateLayoutState();
    }

    public int GetRowCount()
    {
        return mRowCount;
    }

    public void SetRowCount(int rowCount)
    {
        // A new row count can change the row-number digits and so the strip width, which
        // UpdateExtent recomputes.
        mRowCount = rowCount;
        UpdateLayoutState();
    }

    public double GetRowHeight()
    {
        return mRowHeight;
    }

    public void SetRowHeight(double rowHeight)
    {
        mRowHeight = rowHeight;
        // Every vertical position, the header height and the vertical snapping follow this value.
        UpdateLayoutState();
    }

    public int GetVisibleRowCount()
    {
        return mRowsVisible;
    }

    public int GetVisibleColumnCount()
    {
        return mColumnsVisible;
    }

    public int GetFirstVisibleRow()
    {
        return mRowsVisibleBegin;
    }

    public int GetLastVisibleRow()
    {
        return mRowsVisibleEnd;
    }

    public int GetFirstVisibleColumn()
    {
        return mColumnsVisibleIndexStart;
    }

    public int GetLastVisibleColumn()
    {
        return mColumnsVisibleIndexEnd;
    }

    public double GetHeaderHeight()
    {
        // The header is exactly one row tall, so data row 0 starts at content y equal to the row
        // height.
        return GetRowHeight();
    }

    #endregion

    #region Colors

    public Color GetBackgroundColor()
    {
        return mColorBackground;
    }

    public void SetBackgroundColor(Color color)
    {
        mColorBackground = color;
        // Each color setter swaps in a new frozen brush; the next OnRender picks it up, but
        // nothing here repaints.
        mColorBackgroundBrush = new SolidColorBrush(mColorBackground);
        mColorBackgroundBrush.Freeze();
    }

    public Color GetRangeSelectionColor()
    {
        return mColorRangeSelection;
    }

    public void SetRangeSelectionColor(Color color)
    {
        mColorRangeSelection = color;
        mColorRangeSelectionBrush = new SolidColorBrush(mColorRangeSelection);
        mColorRangeSelectionBrush.Freeze();
    }

    public Color GetTextColor()
    {
        return mColorText;
    }

    public void SetTextColor(Color color)
    {
        mColorText = color;
        mColorTextBrush = new SolidColorBrush(mColorText);
        mColorTextBrush.Freeze();
    }

    public Color GetRowBackgroundColor()
    {
        return mColorRowBackground;
    }

    public void SetRowBackgroundColor(Color color)
    {
        mColorRowBackground = color;
        mColorRowBackgroundBrush = new SolidColorBrush(mColorRowBackground);
        mColorRowBackgroundBrush.Freeze();
    }

    public Color GetHeaderTextColor()
    {
        return mColorHeaderText;
    }

    public void SetHeaderTextColor(Color color)
    {
        mColorHeaderText = color;
        mColorHeaderTextBrush = new SolidColorBrush(mColorHeaderText);
        mColorHeaderTextBrush.Freeze();
    }

    public Color GetGridLineColor()
    {
        return mColorLine;
    }

    public void SetGridLineColor(Color color)
    {
        mColorLine = color;
        mColorLineBrush = new SolidColorBrush(mColorLine);
        mColorLineBrush.Freeze();
        // One-pixel pen for all grid lines; lines are drawn at x.5 or y.5 so the stroke covers one
        // device pixel.
        mLinePen = new Pen(mColorLineBrush, 1.0);
        mLinePen.Freeze();
    }

    public Color GetActiveHeaderColor()
    {
        return mColorActiveHeader;
    }

    public void SetActiveHeaderColor(Color color)
    {
        mColorActiveHeader = color;
        mColorActiveHeaderBrush = new SolidColorBrush(mColorActiveHeader);
        mColorActiveHeaderBrush.Freeze();
    }

    public Color GetSelectedHeaderColor()
    {
        return mColorSelectedHeader;
    }

    public void SetSelectedHeaderColor(Color color)
    {
        mColorSelectedHeader = color;
        mColorSelectedHeaderBrush = new SolidColorBrush(mColorSelectedHeader);
        mColorSelectedHeaderBrush.Freeze();
    }

    public Color GetCursorCellColor()
    {
        return mColorCursorCell;
    }

    public void SetCursorCellColor(Color color)
    {
        mColorCursorCell = color;
        mColorCursorCellBrush = new SolidColorBrush(mColorCursorCell);
        mColorCursorCellBrush.Freeze();
    }

    public Color GetSelectedCellColor()
    {
        return mColorSelectedCell;
    }

    public void SetSelectedCellColor(Color color)
    {
        mColorSelectedCell = color;
        mColorSelectedCellBrush = new SolidColorBrush(mColorSelectedCell);
        mColorSelectedCellBrush.Freeze();
    }

    public Color GetActiveHeaderTextColor()
    {
        return mColorActiveHeaderText;
    }

    public void SetActiveHeaderTextColor(Color color)
    {
        mColorActiveHeaderText = color;
        mColorActiveHeaderTextBrush = new SolidColorBrush(mColorActiveHeaderText);
        mColorActiveHeaderTextBrush.Freeze();
    }

    public Color GetCursorCellTextColor()
    {
        return mColorCursorCellText;
    }

    public void SetCursorCellTextColor(Color color)
    {
        mColorCursorCellText = color;
        mColorCursorCellTextBrush = new SolidColorBrush(mColorCursorCellText);
        mColorCursorCellTextBrush.Freeze();
    }

    public Color GetHoverButtonColor()
    {
        return mColorHoverButton;
    }

    public void SetHoverButtonColor(Color color)
    {
        mColorHoverButton = color;
        mColorHoverButtonBrush = new SolidColorBrush(mColorHoverButton);
        mColorHoverButtonBrush.Freeze();
    }

    public Color GetIconColor()
    {
        return mColorIcon;
    }

    public void SetIconColor(Color color)
    {
        mColorIcon = color;
        mColorIconBrush = new SolidColorBrush(mColorIcon);
        mColorIconBrush.Freeze();
        // One-pixel pen for the tree toggle outlines; the brush alone fills the expanded marker.
        mIconPen = new Pen(mColorIconBrush, 1.0);
        mIconPen.Freeze();
    }

    /// <summary>
    /// Gets the dotted pen used for the focus rectangle
    /// </summary>
    public Pen GetFocusRectPen()
    {
        // Built lazily because FindResource needs the element to resolve the theme brush; the dash
        // pattern is 2 pixels on, 2 off.
        if (mFocusRectPen == null)
        {
            mFocusRectPen = new Pen((Brush)this.FindResource(ResourceStrings.GetString(1641163940)), 1.0);
            mFocusRectPen.DashCap = PenLineCap.Square;
            mFocusRectPen.DashStyle = new DashStyle(new DoubleCollection() { 2, 2 }, 0);
            mFocusRectPen.Freeze();
        }
        return mFocusRectPen;
    }

    /// <summary>
    /// Stores the specified typeFace for rendering text
    /// </summary>
    public Typeface GetTypeface()
    {
        // The typeface is built once from the family name read at first use and reused for all
        // text measurement and drawing.
        if (mDefaultTypeface == null)
        {
            mDefaultTypeface = new Typeface(GetFontFamilyName());
        }
        return mDefaultTypeface;
    }

    private void ApplyThemeColors()
    {
        // Background and range selection read the same resource, so the area behind the cells
        // matches the canvas until the range color is set on its own.
        SetBackgroundColor((Color)this.FindResource(ResourceStrings.GetString(1641163966)));
        SetRangeSelectionColor((Color)this.FindResource(ResourceStrings.GetString(1641163966)));
        SetTextColor((Color)this.FindResource(ResourceStrings.GetString(1641163922)));
        SetRowBackgroundColor((Color)this.FindResource(ResourceStrings.GetString(1641164011)));
        SetHeaderTextColor((Color)this.FindResource(ResourceStrings.GetString(1641163922)));
        SetGridLineColor((Color)this.FindResource(ResourceStrings.GetString(1641163983)));
        SetHoverButtonColor((Color)this.FindResource(ResourceStrings.GetString(1641163812)));
        SetIconColor((Color)this.FindResource(ResourceStrings.GetString(1641163781)));
        // Active and selected headers start with the plain header background, so header selection
        // shows only through the text brush until these are set.
        SetActiveHeaderColor(GetRowBackgroundColor());
        SetSelectedHeaderColor(GetRowBackgroundColor());
        // Transparent cursor and selected cell colors make OnRender use the provider's background
        // for those cells instead.
        SetCursorCellColor(Colors.Transparent);
        SetSelectedCellColor(Colors.Transparent);
        // Cursor cell text and active header text start equal to the normal text colors.
        SetCursorCellTextColor(GetTextColor());
        SetActiveHeaderTextColor(GetHeaderTextColor());
    }

    #endregion

    #region Layout

    private void OnScrollTimerTick(object sender, EventArgs e)
    {
        // A delta of zero leaves the timer running without scrolling.
        if (mScrollTimerDelta == 0)
            return;

        // Moves 10 pixels per unit per 100 ms tick, e.g. a delta of -2 scrolls left 20 pixels per
        // tick, 200 pixels per second, clamped by SetScrollOffset.
        SetHorizontalOffset(HorizontalOffset + (mScrollTimerDelta * 10));
    }

    public void RefreshView()
    {
        // Dereferences ScrollOwner, so this may only run once the canvas is hosted in a
        // ScrollViewer.
        this.InvalidateArrange();
        this.InvalidateMeasure();
        this.ScrollOwner.InvalidateScrollInfo();
        // Recomputes the extent and visible range synchronously, so the queued render draws with
        // current ranges even before layout runs.
        UpdateLayoutState();
        this.InvalidateVisual();
    }

    public void ResetView(bool clearColumns, bool refresh)
    {
        // Clearing the row count first makes the following offset resets clamp against an empty
        // extent.
        SetRowCount(0);

        if (clearColumns)
            mColumns.Clear();

        // Cursor and selection go back to none before both offsets reset to zero.
        SetCursorColumn(-1);
        SetCursorRow(-1);
        GetSelectedColumns().Clear();

        SetHorizontalOffset(0);
        SetVerticalOffset(0);
        // Drops a border drag in progress, so a later mouse move does not keep resizing.
        mColumnResizing = -1;

        // With refresh false the caller is responsible for repainting.
        if (refresh)
            RefreshView();
    }

    private void OnHeaderContextMenuClosed(object sender, RoutedEventArgs e)
    {
        if (GetHoverButtons())
        {
            // The pointer may have moved while the menu was open, so header and hover button are
            // hit-tested again.
            var mousePoint = Mouse.GetPosition(this);

            mHeaderMouseOver = GetHeaderColumnAt(mousePoint);
            mIsHoverButtonOver = mHeaderMouseOver > -1 && GetHoverButtonColumnAt(mousePoint) == mHeaderMouseOver;

            this.InvalidateVisual();
        }
    }

    /// <summary>
    /// Sets the scroll offset, clamped to the extent; the vertical offset snaps to whole rows
    /// </summary>
    public void SetScrollOffset(double x, double y)
    {
        // Each axis is processed only when its requested value differs from the stored one; the
        // other axis keeps its value.
        bool changed = false;

        if (mOffset.X != x)
        {
            changed = true;
            // When the content is narrower than the viewport or x is negative the offset is 0;
            // otherwise it is capped so the right edge of the content meets the viewport, e.g.
            // extent 800, viewport 500, x 400 gives 300.
            if (x < 0 || mViewport.Width >= mExtent.Width)
            {
                x = 0;
            }
            else if (x + mViewport.Width >= mExtent.Width)
            {
                x = mExtent.Width - mViewport.Width;
            }
            mOffset.X = x;
        }

        if (mOffset.Y != y)
        {
            changed = true;
            // Same clamping as the horizontal axis, using heights.
            if (y < 0 || mViewport.Height >= mExtent.Height)
            {
                y = 0;
            }
            else if (y + mViewport.Height >= mExtent.Height)
            {
                y = mExtent.Height - mViewport.Height;
            }
            // Snaps upward to a whole row, e.g. row height 19 and y 30 give ceil(1.58) × 19 = 38;
            // a clamped value that is not a row multiple also rounds up to the next row.
            mOffset.Y = GetRowHeight() * Math.Ceiling(y / GetRowHeight());
        }

        if (changed)
        {
            // InvalidateArrange leads to ArrangeOverride, which calls InvalidateScrollInfo; when
            // the owner then reports a scroll change, OnScrollOwnerScrollChanged repaints.
            this.InvalidateArrange();
            UpdateLayoutState();
        }
    }

    private void UpdateLayoutState()
    {
        // The extent goes first because it refreshes mCounterWidth, which GetColumnAt uses when
        // the visible column range is found.
        UpdateExtent();
        UpdateVisibleRange();
    }

    private void UpdateExtent()
    {
        // Recomputed every time, because the number of digits in the row count decides the width,
        // e.g. going from 99 to 100 rows widens the strip.
        mCounterWidth = GetShowRowNumbers() ? ComputeRowNumberWidth() : 0;
        // With no columns the height is 0 even when rows exist; otherwise rows × height plus the
        // header, e.g. 100 × 19 + 19 = 1919.
        double height = mColumns.Count > 0 ? GetRowCount() * GetRowHeight() + GetHeaderHeight() : 0;
        // The width includes the row-number strip, so content x coordinates start at the left of
        // that strip.
        mExtent = new Size(ComputeTotalWidth(), height);
    }

    private void UpdateVisibleRange()
    {
        // Whole rows fitting under the header, e.g. viewport 400 and row 19 give floor(381 / 19) =
        // 20; the first row comes from the offset, which is already a row multiple.
        mRowsVisible = (int)Math.Floor((ViewportHeight - GetHeaderHeight()) / GetRowHeight());
        mRowsVisibleBegin = (int)Math.Floor(VerticalOffset / GetRowHeight());
        // The end is inclusive, so one more row than fits is drawn and a partly visible last row
        // is painted, e.g. begin 5 gives end 25.
        mRowsVisibleEnd = mRowsVisibleBegin + mRowsVisible;

        // Both ends are clamped to the last row; with zero rows they become -1, which OnRender
        // tests to skip cell drawing.
        if (mRowsVisibleBegin > GetRowCount() - 1)
            mRowsVisibleBegin = GetRowCount() - 1;

        if (mRowsVisibleEnd > GetRowCount() - 1)
            mRowsVisibleEnd = GetRowCount() - 1;

        // With atMargin, a position inside the row-number strip maps to column 0 and a position
        // past the last column maps to the last one, so the range is valid whenever columns exist.
        mColumnsVisibleIndexStart = GetColumnAt(HorizontalOffset, true);
        mColumnsVisibleIndexEnd = GetColumnAt(HorizontalOffset + ViewportWidth, true);
        mColumnsVisible = mColumnsVisibleIndexEnd - mColumnsVisibleIndexStart + 1;
    }

    /// <summary>
    /// Scrolls so that the given cell is visible
    /// </summary>
    /// <returns>
    /// The return result is to indicate if scrolling is taking place
    /// </returns>
    public bool EnsureCellVisible(int column, int row)
    {
        // Scrolling changes trigger their own repaint through the scroll owner, so callers use
        // this result to decide whether to repaint themselves.
        bool scrollDrawingInEffect = false;

        if (column != -1)
        {
            // x is the column's left edge in content coordinates, which include the row-number
            // strip.
            double x = GetColumnOffset(column);
            double width = mColumns[column].Width;

            // Move all the way left
            if (x < this.HorizontalOffset + mCounterWidth)
            {
                // A column hidden under the row-number strip or off the left is brought so its
                // left edge sits just right of the strip.
                SetHorizontalOffset(x - mCounterWidth);
                scrollDrawingInEffect = true;
            }

            // Move all the way right
            if (x + width > this.HorizontalOffset + this.ViewportWidth)
            {
                // A column past the right edge is brought so its right edge meets the viewport's
                // right, e.g. x 500, width 100, viewport 400 gives offset 200; for a column wider
                // than the viewport this second move wins.
                SetHorizontalOffset(x + width - this.ViewportWidth);
                scrollDrawingInEffect = true;
            }
        }

        if (row != -1)
        {
            // Move row to top
            double y = row * GetRowHeight() + GetHeaderHeight();
            // y is the row's top in content coordinates, including the header; a row above the
            // first visible one scrolls up to offset row × height, placing it just under the
            // header.
            if (y < this.VerticalOffset + GetHeaderHeight())
            {
                SetVerticalOffset(y - GetHeaderHeight());
                scrollDrawingInEffect = true;
            }

            // Move row to bottom
            if (y + GetHeaderHeight() > this.VerticalOffset + this.ViewportHeight)
            {
                // y plus one header height is the row's bottom, since the header is one row tall,
                // e.g. row 30, height 19: 608 > 400 sets offset 208, snapped up to 209.
                SetVerticalOffset(y + GetHeaderHeight() - this.ViewportHeight);
                scrollDrawingInEffect = true;
            }
        }

        return scrollDrawingInEffect;
    }

    /// <summary>
    /// Get the text of the cursor cell
    /// </summary>
    public string GetCursorCellText()
    {
        // Null when no provider is set or the cursor is on the header or absent.
        if (GetCellTextProvider() != null && GetCursorColumn() > -1 && GetCursorRow() > -1)
            return GetCellTextProvider()(GetCursorColumn(), GetCursorRow()).Item1;

        return null;
    }

    public string GetCursorColumnName()
    {
        // Empty string when there are no columns or the cursor column is out of range.
        if (!CollectionUtil.IsListNullOrEmpty(mColumns) && NumberUtil.IsBetween(GetCursorColumn(), 0, mColumns.Count - 1, true, true))
            return mColumns[GetCursorColumn()].Name;

        return string.Empty;
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        // The size offered by the ScrollViewer becomes the viewport; the extent is recomputed
        // before the offsets are checked against it.
        mViewport = availableSize;
        UpdateExtent();

        double width = ViewportWidth;
        // Keeps the offset valid after a resize, e.g. extent 800 and offset 300 with a viewport
        // growing to 600 gives 900 ≥ 800, so the offset becomes 200.
        if (width >= mExtent.Width)
        {
            SetHorizontalOffset(0);
        }
        else if (mOffset.X + width >= mExtent.Width)
        {
            SetHorizontalOffset(mExtent.Width - width);
        }

        double height = ViewportHeight;
        // Vertical clamping works the same way, and SetVerticalOffset then snaps the result to
        // whole rows.
        if (height >= mExtent.Height)
        {
            SetVerticalOffset(0);
        }
        else if (mOffset.Y + height >= mExtent.Height)
        {
            SetVerticalOffset(mExtent.Height - height);
        }

        // The visible range is computed after the offsets settle, so OnRender and hit tests use
        // the clamped offsets.
        UpdateVisibleRange();
        return base.MeasureOverride(availableSize);
    }

    protected override Size ArrangeOverride(Size arrangeSize)
    {
        // Keeps the ScrollViewer's bars in step with the current extent, viewport and offsets
        // after every arrange.
        UpdateLayoutState();
        ScrollOwner.InvalidateScrollInfo();
        return base.ArrangeOverride(arrangeSize);
    }

    #endregion

    #region Overrides and Paint Handlers

    protected override void OnRender(DrawingContext dc)
    {
        // Nothing is drawn in the designer.
        if (WpfUtil.IsDesignMode()) // Stops execution while in design
        {
            return;
        }

        // Everything is drawn in viewport coordinates; content positions are shifted by
        // subtracting the scroll offsets.
        dc.DrawRectangle(mColorBackgroundBrush, null, new Rect(0, 0,
            this.ViewportWidth, this.ViewportHeight));

        if (CollectionUtil.IsListNullOrEmpty(mColumns))
        {
            // With no columns only the empty text is shown, centred with 10 pixels of padding on
            // each side.
            var notFoundText = WpfUtil.FormatText(GetEmptyText(), GetTypeface(), GetFontSize(), false, 
                ViewportWidth - 20 /* padding */, this.ViewportHeight, TextAlignment.Center, mColorTextBrush, true);
            dc.DrawText(notFoundText, new Point(10 /* padding */, 5));
            return;
        }

        int row, column;
        Tuple<string, TextAlignment, Brush, Brush> queryResult = null;
        // Screen x of the first visible column's left edge; it is negative when that column is
        // partly scrolled off the left.
        double columnsLeft = GetColumnOffset(mColumnsVisibleIndexStart) - HorizontalOffset;
        var hPoint = columnsLeft;
        double rowY;

        // Draw Cell Values
        if (this.mRowsVisibleEnd >= 0)
        {
            // Right edge of the last visible column and total height of the visible rows; the
            // range selection brush fills this area behind the cells.
            double widthOfGrid = GetColumnOffset(mColumnsVisibleIndexEnd) + mColumns[mColumnsVisibleIndexEnd].Width - HorizontalOffset;
            double heightOfGrid = (mRowsVisibleEnd - mRowsVisibleBegin + 1) * GetRowHeight() - 1;

            if (widthOfGrid > 0 && heightOfGrid > 0)
            {
                dc.DrawRectangle(mColorRangeSelectionBrush, null, new Rect(0, GetHeaderHeight(), widthOfGrid, heightOfGrid));
            }

            // Columns form the outer loop, so providers are queried column by column, top to
            // bottom.
            for (column = mColumnsVisibleIndexStart; column <= mColumnsVisibleIndexEnd; column++)
            {
                for (row = mRowsVisibleBegin; row <= mRowsVisibleEnd; row++)
                {
                    // Without a provider each cell is empty, left-aligned and uses the theme
                    // brushes.
                    if (GetCellTextProvider() != null)
                        queryResult = GetCellTextProvider()(column, row);
                    else
                        queryResult = new Tuple<string, TextAlignment, Brush, Brush>(string.Empty, TextAlignment.Left, null, null);

                    var cellHighlight = false;

                    if (GetCellHighlightProvider() != null)
                        cellHighlight = GetCellHighlightProvider()(column, row);

                    // Cell Rendering
                    rowY = row * GetRowHeight() + GetHeaderHeight() - VerticalOffset;
                    // The row's top on screen; the cell rectangle leaves its last pixel column and
                    // row free for grid lines.
                    var rRect = GetRect(hPoint, rowY, mColumns[column].Width, GetRowHeight());

                    bool drawTreeToggle = HasTreeToggle(column);
                    // In the first column with tree toggles on, text starts 17 pixels further
                    // right to clear the toggle box.
                    int toggleShift = drawTreeToggle ? 17 : 0;

                    bool isCursorCell = column == GetCursorColumn() && row == GetCursorRow();
                    // A selected column is highlighted only while the cursor sits on the header
                    // row; once a data cell has the cursor, no column is shown as selected.
                    bool isSelectedColumn = GetSelectedColumns().Contains(column) && GetCursorRow() == -1;

                    // Ordinary cells use the provider's background and text brush; the cursor cell
                    // and selected column cells take the branch below.
                    if (!isCursorCell && !isSelectedColumn)
                    {
                        if (queryResult.Item3 != null)
                        {
                            dc.DrawRectangle(queryResult.Item3, null, rRect);
                        }

                        GetCellRenderer()?.Invoke(dc, column, row, rRect);

                        var textBrush = queryResult.Item4 == null ? mColorTextBrush : queryResult.Item4;
                        // Text width leaves 2 pixels on each side and the toggle room, and the
                        // height leaves the bottom grid-line pixel.
                        var cellValue = FormatCellText(queryResult.Item1, cellHighlight,
                            mColumns[column].Width - 4 - toggleShift, GetRowHeight() - 1, queryResult.Item2, textBrush);

                        if (cellValue != null)
                        {
                            var renderYPoint = rowY + (GetRowHeight() - textLineHeight) / 2;
                            // Text is inset 1.5 pixels from the cell's left and centred vertically
                            // using the shared line height.
                            dc.DrawText(cellValue, new Point(hPoint + 1.5 + toggleShift, renderYPoint));
                        }
                    }
                    else
                    {
                        Brush cellBackground = null;
                        if (isCursorCell)
                        {
                            // A non-transparent cursor or selected cell color wins; otherwise the
                            // provider's background is kept.
                            cellBackground = mColorCursorCell != Colors.Transparent ? mColorCursorCellBrush : queryResult.Item3;
                        }
                        else if (isSelectedColumn)
                        {
                            cellBackground = mColorSelectedCell != Colors.Transparent ? mColorSelectedCellBrush : queryResult.Item3;
                        }
                        if (cellBackground != null)
                        {
                            dc.DrawRectangle(cellBackground, null, rRect);
                        }

                        GetCellRenderer()?.Invoke(dc, column, row, rRect);

                        // Without a provider brush the text uses the cursor text brush, for the
                        // cursor cell and for selected column cells alike.
                        var textBrush = queryResult.Item4 == null ? mColorCursorCellTextBrush : queryResult.Item4;
                        var cellValue = FormatCellText(queryResult.Item1, cellHighlight, mColumns[column].Width - 4 - toggleShift, GetRowHeight() - 1, queryResult.Item2, textBrush);
                        if (cellValue != null)
                        {
                            var renderYPoint = rowY + (GetRowHeight() - textLineHeight) / 2;
                            dc.DrawText(cellValue, new Point(hPoint + 1.5 + toggleShift, renderYPoint));
                        }

                        // The dotted focus rectangle is drawn after the text, so it stays on top
                        // of the cell content.
                        if (GetShowCellFocus() & isCursorCell)
                        {
                            dc.DrawRectangle(null, GetFocusRectPen(), GetFocusRect(hPoint, rowY, mColumns[column].Width, GetRowHeight()));
                        }
                    }

                    if (drawTreeToggle)
                    {
                        // The toggle is drawn after the cell text and background, on top of both.
                        DrawTreeToggle(dc, hPoint, rowY, row);
                    }

                    // rowY now points to the row's bottom; the horizontal line below sits on the
                    // pixel row that GetRect left empty.
                    rowY += GetRowHeight();

                    // Horizontal grid lines are drawn only during the first visible column's pass,
                    // each spanning the full content width, so each row gets one line.
                    if (column == mColumnsVisibleIndexStart)
                    {
                        dc.DrawLine(mLinePen, new Point(0.0, rowY - 0.5), new Point(this.ExtentWidth - this.HorizontalOffset, rowY - 0.5));
                    }
                }

                hPoint += mColumns[column].Width;
            }
        }

        // With borders on, header and row-number backgrounds start one pixel lower so the top
        // border line shows.
        double borderTop = GetShowRowBorders() ? 1 : 0;

        if (GetShowRowNumbers())
        {
            // Fills the corner above the row numbers so the header row is continuous across the
            // strip.
            Rect rHeaderCounter = new Rect(borderTop, borderTop, mCounterWidth, GetHeaderHeight() - 1);
            dc.DrawRectangle(mColorRowBackgroundBrush, null, rHeaderCounter);
        }

        if (GetShowRowBorders())
        {
            // Left and top border lines, ending where the content does.
            dc.DrawLine(mLinePen, new Point(0.5, 0), new Point(0.5, this.ExtentHeight - VerticalOffset - 1));
            dc.DrawLine(mLinePen, new Point(0, 0.5), new Point(ExtentWidth - HorizontalOffset, 0.5));
        }

        // COLUMNS HEADERS
        hPoint = columnsLeft;
        // Headers are drawn after the cells.
        for (column = mColumnsVisibleIndexStart; column <= mColumnsVisibleIndexEnd; column++)
        {
            // A header is active only when deselection is allowed and the cursor is on that
            // column's header.
            var isActiveColumn = GetAllowDeselect() && GetCursorColumn() == column && GetCursorRow() == -1;
            var isSelectedColumn = GetSelectedColumns().Contains(column) && GetCursorRow() == -1;

            Brush headerBackground;
            if (isActiveColumn)
            {
                headerBackground = mColorActiveHeaderBrush;
            }
            else if (isSelectedColumn)
            {
                headerBackground = mColorSelectedHeaderBrush;
            }
            else
            {
                headerBackground = mColorRowBackgroundBrush;
            }
            Rect rHeader = new Rect(hPoint, GetShowRowBorders() ? 1 : 0, mColumns[column].Width, GetHeaderHeight() - 1);

            dc.DrawRectangle(headerBackground, null, rHeader);

            Brush headerTextBrush = null;
            if (GetHeaderBrushProvider() != null)
            {
                // The header brush provider overrides the choice between normal and active text
                // brushes.
                headerTextBrush = GetHeaderBrushProvider()(column);
            }
            else if (isActiveColumn | isSelectedColumn)
            {
                // Active and selected headers share the active header text brush.
                headerTextBrush = mColorActiveHeaderTextBrush;
            }
            else
            {
                headerTextBrush = mColorHeaderTextBrush;
            }

            // Arrow of the column header
            double arrowShift = 0;
            // The sort arrow sits at the right edge normally, but moves to the left edge when
            // hover buttons are on, because the hover button takes the right edge.
            if (mColumns[column].AdditionalContentType != ArrowKind.None)
            {
                // Cloned because a per-column transform is assigned to the shared geometry.
                var geometryForColumn = mColumns[column].AdditionalContentType == ArrowKind.Up
                    ? DataGridColumn.ArrowUpGeometry.Value.Clone()
                    : DataGridColumn.ArrowDownGeometry.Value.Clone();

                double columnHeaderXPoint = !GetHoverButtons()
                    ? hPoint + mColumns[column].Width - (geometryForColumn.Bounds.Width + DataGridColumn.ArrowContentMargin)
                    : hPoint + DataGridColumn.ArrowContentMargin;

                var columnHeaderYPoint = (GetHeaderHeight() - geometryForColumn.Bounds.Height) / 2;
                geometryForColumn.Transform = new TranslateTransform(columnHeaderXPoint, columnHeaderYPoint);
                var geometryForColumnBrush = mColumns[column].AdditionalContentBrush ?? mColorIconBrush;
                dc.DrawGeometry(geometryForColumnBrush, null, geometryForColumn);
                // The arrow's width plus 8 pixels is taken off the space available for the title.
                arrowShift = geometryForColumn.Bounds.Width + 8;
            }

            // Column header highlighting
            double highlightOffset = 0;
            // The column's highlight pen draws a line along the top of the header; the hover
            // button background and the header focus rectangle then start 2 pixels lower.
            if (mColumns[column].AdditionalHighlightType != default)
            {
                dc.DrawLine(mColumns[column].AdditionalHighlightPen,
                    new Point(hPoint, 1), new Point(hPoint + mColumns[column].Width, 1));
                highlightOffset = 2;
            }

            // Hover button when the mouse is over the header
            double hoverButtonShift = 0;
            // Only the header under the pointer shows the hover button.
            if (GetHoverButtons() && mHeaderMouseOver == column)
            {
                var hoverButtonImage = hoverImage.Value;
                // The image width plus 8 pixels is taken off the title space and is also the width
                // of the button background.
                hoverButtonShift = (int)hoverButtonImage.Width + 8;

                if (mIsHoverButtonOver)
                {
                    // The button background is filled only while the pointer is on the button
                    // itself.
                    double backgroundTop = GetShowRowBorders() ? 1 : 0;
                    backgroundTop += highlightOffset;

                    var rHoverButton = new Rect(hPoint + mColumns[column].Width - hoverButtonShift,
                        backgroundTop, hoverButtonShift, GetHeaderHeight() - highlightOffset - 1);

                    dc.DrawRectangle(mColorHoverButtonBrush, null, rHoverButton);
                }

                // The image is centred vertically, rounded up to a whole pixel, and placed 4
                // pixels from the column's right edge.
                var hoverButtonY = Math.Ceiling((GetHeaderHeight() - hoverButtonImage.Height) / 2);
                var hoverButtonX = hPoint + mColumns[column].Width - (hoverButtonImage.Width + 4);
                dc.DrawImage(hoverButtonImage, new Rect(hoverButtonX, hoverButtonY, hoverButtonImage.Width, hoverButtonImage.Height));
            }

            // Header titles are always emphasized and get the width left after the hover button,
            // the arrow and 4 pixels of padding.
            var title = FormatCellText(mColumns[column].Name, true,
                mColumns[column].Width - hoverButtonShift - arrowShift - 4, GetHeaderHeight() - 1, TextAlignment.Left, headerTextBrush);
            if (title != null)
            {
                // When hover buttons push the arrow to the left, the title starts after it;
                // otherwise it starts 1.5 pixels in.
                var renderXPoint = GetHoverButtons() && mColumns[column].AdditionalContentType != ArrowKind.None
                    ? hPoint + arrowShift
                    : hPoint + 1.5;
                var renderYPoint = (GetHeaderHeight() - textLineHeight) / 2;
                dc.DrawText(title, new Point(renderXPoint, renderYPoint));

                // The header focus rectangle is drawn only when the column has a title to draw.
                if (GetShowCellFocus() && column == GetCursorColumn() && GetCursorRow() == -1)
                {
                    dc.DrawRectangle(null, GetFocusRectPen(),
                        GetFocusRect(hPoint, highlightOffset, mColumns[column].Width, GetHeaderHeight() - highlightOffset));
                }
            }

            // Vertical grid line at each column's right edge, down to the end of the content; the
            // line along the bottom of the header follows after the loop.
            hPoint += mColumns[column].Width;
            dc.DrawLine(mLinePen, new Point(hPoint - 0.5, 0), new Point(hPoint - 0.5, ExtentHeight - VerticalOffset - 1));
        }

        // Draw Border Line at the ending section of the column header
        dc.DrawLine(mLinePen, new Point(0.0, GetHeaderHeight() - 0.5), new Point(ExtentWidth - HorizontalOffset, GetHeaderHeight() - 0.5));

        // ROW NUMBERS
        if (GetShowRowNumbers() && mRowsVisibleEnd >= 0)
        {
            // Row numbers are drawn last so the strip covers any cell content scrolled beneath it;
            // labels are one-based, row 0 shows "1".
            for (row = mRowsVisibleBegin; row <= mRowsVisibleEnd; row++)
            {
                double vPoint = row * GetRowHeight() + GetHeaderHeight() - VerticalOffset;
                var rHeaderCounter = new Rect(borderTop, vPoint, mCounterWidth, GetRowHeight() - 1);
                dc.DrawRectangle(mColorRowBackgroundBrush, null, rHeaderCounter);

                var counter = WpfUtil.FormatText((row + 1).ToString(), GetTypeface(), GetFontSize(), false,
                    mCounterWidth, GetRowHeight() - 1, TextAlignment.Center, mColorHeaderTextBrush, true);
                var renderYPointRowCounter = vPoint + (GetRowHeight() - textLineHeight) / 2;
                // Labels are centred in the strip by the formatted text's width and alignment, so
                // x is 0.
                dc.DrawText(counter, new Point(0, renderYPointRowCounter));
            }

            // Right border of the row-number strip.
            dc.DrawLine(mLinePen, new Point(mCounterWidth - 0.5, 0), new Point(mCounterWidth - 0.5, ExtentHeight - VerticalOffset - 1));
        }
    }

    /// <summary>
    /// Renders the tree toggle of a row and, when the row has children, the expanded marker
    /// </summary>
    private void DrawTreeToggle(DrawingContext dc, double columnX, double rowY, int row)
    {
        // Cloned because a per-row transform is assigned; the box is centred vertically, rounded
        // down, and placed 3.5 pixels in so its one-pixel outline falls on whole pixels.
        Geometry toggle = treeToggleGeometry.Value.Clone();
        double height = Math.Floor((GetRowHeight() - toggle.GetRenderBounds(null).Height) / 2);
        toggle.Transform = new TranslateTransform(columnX + 3.5, rowY + height - 0.5);
        dc.DrawGeometry(null, mIconPen, toggle);

        // The filled marker is nudged 3 pixels right and down so it sits inside the outline.
        if (GetChildIndicatorProvider() != null && GetChildIndicatorProvider()(row))
        {
            toggle = expandedToggleGeometry.Value.Clone();
            height += 3;
            toggle.Transform = new TranslateTransform(columnX + 3.5 + 3, rowY + height - 0.5);
            dc.DrawGeometry(mColorIconBrush, mIconPen, toggle);
        }
    }

    /// <summary>
    /// Formats the text of a cell, limited in length to what can fit the width
    /// </summary>
    private FormattedText FormatCellText(string textInput, bool emphasize,
            double maxWidth, double maxHeight, TextAlignment textAlignment, Brush textColor)
    {
        // Null for empty text; callers test for null and draw nothing.
        if (string.IsNullOrEmpty(textInput))
            return null;

        // Caps the character count from the pixel width, e.g. a factor of 180 and a width of 96
        // allow 96 × 180 / 1000 = 17 characters.
        var maxLength = (int)maxWidth * GetTextWidthFactor() / 1000;

        // A column too narrow for a single character gets no text at all.
        if (maxLength <= 0)
            return null;

        // Only the prefix that could fit is formatted, whatever the length of the input.
        if (textInput.Length > maxLength)
            textInput = textInput.Substring(0, maxLength);

        return WpfUtil.FormatText(StringUtil.AbbreviateMultilineTextWithEllipsis(textInput), GetTypeface(),
            GetFontSize(), emphasize, maxWidth, maxHeight, textAlignment, textColor, true);
    }

    /// <summary>
    /// Returns a Rectangle representing the section of cell
    /// </summary>
    private Rect GetRect(double left, double top, double width, double height)
    {
        // Width and height shrink by one so the right and bottom pixel remain free for grid lines.
        return new Rect(left, top, width - 1, height - 1);
    }

    /// <summary>
    /// Returns a Rectangle representing the Outside Edge of the Cell, for use in outlining selected cell
    /// </summary>
    private Rect GetFocusRect(double left, double top, double width, double height)
    {
        var tempRect = GetRect(left, top, width, height);
        // Shrinking by half a pixel puts the one-pixel dashed outline on pixel centres inside the
        // cell.
        tempRect.Inflate(-0.5, -0.5);
        return tempRect;
    }

    #endregion

    #region IScrollInfo

    public void SetHorizontalOffset(double offset)
    {
        // Both axis setters go through SetScrollOffset, which clamps and snaps vertical values to
        // whole rows.
        SetScrollOffset(offset, mOffset.Y);
    }

    public void SetVerticalOffset(double offset)
    {
        SetScrollOffset(mOffset.X, offset);
    }

    public Rect MakeVisible(Visual visual, Rect rectangle)
    {
        // The canvas draws its own content, so the requested rectangle is returned without
        // scrolling.
        return rectangle;
    }

    /// <summary>
    /// Gets or sets a value that indicates whether scrolling on the vertical axis is possible.
    /// </summary>
    public bool CanVerticallyScroll
    {
        get { return mCanVerticallyScroll; }
        set { mCanVerticallyScroll = value; }
    }

    /// <summary>
    /// Gets or sets a value that indicates whether scrolling on the horizontal axis is possible.
    /// </summary>
    public bool CanHorizontallyScroll
    {
        get { return mCanHorizontallyScroll; }
        set { mCanHorizontallyScroll = value; }
    }

    /// <summary>
    /// Gets the value that represents the total width of the scroll area. 
    /// </summary>
    public double ExtentWidth
    {
        get { return mExtent.Width; }
    }

    /// <summary>
    /// Gets the value that represents the total height of the scroll area. 
    /// </summary>
    public double ExtentHeight
    {
        get { return mExtent.Height; }
    }

    /// <summary>
    /// Stores the width of the visible portion of the content in the scrolling viewport.
    /// </summary>
    public double ViewportWidth
    {
        get { return mViewport.Width; }
    }

    /// <summary>
    /// The height of the visible portion of the content in the scrolling viewport. 
    /// </summary>
    public double ViewportHeight
    {
        get { return mViewport.Height; }
    }

    /// <summary>
    /// Gets the horizontal scroll offset
    /// </summary>
    public double HorizontalOffset
    {
        get { return mOffset.X; }
    }

    /// <summary>
    /// Gets the vertical scroll offset
    /// </summary>
    public double VerticalOffset
    {
        get { return mOffset.Y; }
    }

    /// <summary>
    /// Gets or sets a Scrollviewer element that controls scrolling behavior. 
    /// </summary>
    public ScrollViewer ScrollOwner
    {
        get { return mScrollOwner; }
        set { mScrollOwner = value; }
    }

    /// <summary>
    /// Performs the actual scroll line down operation.
    /// </summary>
    public void LineDown()
    {
        // One line down is one row; the result is snapped and clamped by SetScrollOffset.
        SetVerticalOffset(VerticalOffset + GetRowHeight());
    }

    /// <summary>
    /// Performs the actual scroll line left operation.
    /// </summary>
    public void LineLeft()
    {
        // Horizontal line steps are 10 pixels.
        SetHorizontalOffset(HorizontalOffset - 10);
    }

    /// <summary>
    /// Performs the actual scroll line right operation.
    /// </summary>
    public void LineRight()
    {
        SetHorizontalOffset(HorizontalOffset + 10);
    }

    /// <summary>
    /// Performs the actual scroll line up operation.
    /// </summary>
    public void LineUp()
    {
        SetVerticalOffset(VerticalOffset - GetRowHeight());
    }
    
    /// <summary>
    /// Performs the actual mouse wheel down operation.
    /// </summary>
    public void MouseWheelDown()
    {
        // A wheel step moves six rows vertically, or 30 pixels horizontally in the methods below.
        SetVerticalOffset(VerticalOffset + GetRowHeight() * 6);
    }

    /// <summary>
    /// Performs the actual mouse wheel left operation.
    /// </summary>
    public void MouseWheelLeft()
    {
        SetHorizontalOffset(HorizontalOffset - 30);
    }

    /// <summary>
    /// Performs the actual mouse wheel right operation.
    /// </summary>
    public void MouseWheelRight()
    {
        SetHorizontalOffset(HorizontalOffset + 30);
    }

    /// <summary>
    /// Performs the actual mouse wheel up operation.
    /// </summary>
    public void MouseWheelUp()
    {
        SetVerticalOffset(VerticalOffset - GetRowHeight() * 6);
    }

    /// <summary>
    /// Performs the actual scroll page down operation.
    /// </summary>
    public void PageDown()
    {
        // A page is the full viewport height, header included, then snapped up to a whole row.
        SetVerticalOffset(VerticalOffset + ViewportHeight);
    }

    /// <summary>
    /// Performs the actual scroll page left operation.
    /// </summary>
    public void PageLeft()
    {
        SetHorizontalOffset(HorizontalOffset - ViewportWidth);
    }

    /// <summary>
    /// Performs the actual scroll page right operation.
    /// </summary>
    public void PageRight()
    {
        SetHorizontalOffset(HorizontalOffset + ViewportWidth);
    }

    /// <summary>
    /// Performs the actual scroll page up operation.
    /// </summary>
    public void PageUp()
    {
        SetVerticalOffset(VerticalOffset - ViewportHeight);
    }

    #endregion

    #region Mouse and Keyboard

    /// <summary>
    /// Implements the mouse down preview, which may cancel a change of the cursor cell
    /// </summary>
    protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
    {
        // Only left and right buttons take part in cursor changes.
        if ((e.ChangedButton != MouseButton.Left) && (e.ChangedButton != MouseButton.Right))
        {
            return;
        }

        if (!CollectionUtil.IsListNullOrEmpty(mColumns) && GetCanChangeSelection() != null)
        {
            Point pt = e.GetPosition(this);
            // A left press on a header border starts a resize and skips the veto; a right press
            // always consults it.
            if (this.GetResizeColumnAt(pt) <= -1 || e.ChangedButton != MouseButton.Left)
            {
                int row, column;
                this.HitTestCell(pt.X, pt.Y, out row, out column);
                // The veto is asked only when the hit cell differs from the current cursor;
                // handling the event keeps OnMouseDown from running.
                if ((GetCursorRow() != row || GetCursorColumn() != column) && !GetCanChangeSelection()(column, row))
                {
                    e.Handled = true;
                    return;
                }
            }
        }
        else
        {
            base.OnPreviewMouseDown(e);
        }
    }

    /// <summary>
    /// Implements the mouse down: when click down is pressed
    /// </summary>
    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        if ((e.ChangedButton != MouseButton.Left) && (e.ChangedButton != MouseButton.Right))
        {
            return;
        }

        // Take Focus, keyboard events need to take place here
        this.Focus();

        // Focus is taken first so the arrow keys work after any click.
        Point pt = e.GetPosition(this);

        // Non-negative only inside the header and within 3 pixels of a column's right border.
        int resizeColumn = this.GetResizeColumnAt(pt);

        if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
        {
            // Double click on a column border auto sizes the column
            if (resizeColumn > -1)
            {
                // Double-clicking a border fits the column to its header and the rows on screen,
                // capped by the column maximum, then reports the final width.
                AutoSizeColumn(resizeColumn, DataGridColumn.MaxWidth);
                GetOnColumnResized()?.Invoke(resizeColumn, mColumns[resizeColumn].Width);
                RefreshView();
                return;
            }

            // The first click of the double click has already moved the cursor to the header, so
            // the cursor column is the header that was double clicked.
            if (GetCursorRow() == -1 && GetCursorColumn() != -1 && GetOnHeaderDoubleClicked() != null 
                && !mIsHoverButtonOver)
            {
                GetOnHeaderDoubleClicked()(GetCursorColumn());
                return;
            }

            GetOnBackgroundDoubleClicked()?.Invoke();
            return;
        }

        // Handle Column Resize
        if (resizeColumn > -1 && e.ChangedButton == MouseButton.Left)
        {
            // Remembers the start x and width so each mouse move computes width from the drag
            // distance; capturing the mouse keeps moves arriving outside the canvas.
            this.mColumnResizing = resizeColumn;
            this.mColumnResizeStartX = pt.X;
            this.mColumnResizeWidth = mColumns[mColumnResizing].Width;
            this.CaptureMouse();
            return;
        }

        if (GetOnHeaderClicked() != null)
        {
            // Remembered now and fired on left mouse up, and only when a header click handler
            // exists.
            mHeaderPressed = GetHeaderColumnAt(pt);
        }

        int row, column;
        this.HitTestCell(pt.X, pt.Y, out row, out column);

        // Compared before the cursor moves, so callbacks fire only on an actual change.
        bool cursorChanged = GetCursorRow() != row || !(GetCursorColumn() == column);
        bool hasChanged = false;

        // Click on the column header
        if (row == -1)
        {
            // Header clicks with Control or Shift edit the column selection; other header clicks
            // replace it.
            if (HelperUtil.IsOneOf(Keyboard.Modifiers, ModifierKeys.Control, ModifierKeys.Shift))
            {
                // Control and left button toggle the clicked column and make it the range anchor;
                // Control on the row-number strip (column -1) clears the selection.
                if (Keyboard.Modifiers == ModifierKeys.Control && e.ChangedButton == MouseButton.Left)
                {
                    if (column > -1)
                    {
                        // If the column is selected, remove from the selection
                        if (GetSelectedColumns().Contains(column))
                        {
                            GetSelectedColumns().Remove(column);
                        }
                        else // Otherwise add the column to the selection
                        {
                            GetSelectedColumns().Add(column);
                        }

                        mLastColumnSelected = column;
                    }
                    else
                    {
                        GetSelectedColumns().Clear();
                    }

                    hasChanged = true;
                }
                // Selecting a range is the intention
                else if (Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    // Shift rebuilds the selection as the inclusive range between the anchor and
                    // the clicked column, e.g. anchor 2 and click 5 give {2,3,4,5}, click 0 gives
                    // {0,1,2}; with no anchor the clicked column becomes the anchor.
                    GetSelectedColumns().Clear();

                    if (column > -1)
                    {
                        if (mLastColumnSelected == -1)
                        {
                            mLastColumnSelected = column;
                        }

                        if (column > mLastColumnSelected)
                        {
                            for (int index = mLastColumnSelected; index <= column; index++)
                            {
                                GetSelectedColumns().Add(index);
                            }
                        }
                        else if (column < mLastColumnSelected)
                        {
                            for (int index = column; index <= mLastColumnSelected; index++)
                            {
                                GetSelectedColumns().Add(index);
                            }
                        }
                        else
                        {
                            GetSelectedColumns().Add(column);
                        }
                    }

                    hasChanged = true;
                }
            }
            else if (e.ChangedButton == MouseButton.Left || !GetSelectedColumns().Contains(column))
            {
                // A left click always resets the selection to the clicked column; a right click
                // does so only when that column is not already selected, so right-clicking inside
                // a multi-selection keeps it for the header menu.
                GetSelectedColumns().Clear();
                if (column > -1)
                {
                    GetSelectedColumns().Add(column);
                }

                // Use as anchor for the shift key
                mLastColumnSelected = column;
                hasChanged = true;
            }

            if (GetHoverButtons())
            {
                // The hover state is refreshed so the button highlight matches the click position.
                mHeaderMouseOver = GetHeaderColumnAt(pt);
                mIsHoverButtonOver = mHeaderMouseOver > -1 && GetHoverButtonColumnAt(pt) == mHeaderMouseOver;
            }
        }
        else if (GetSelectedColumns().Count != 1 || !GetSelectedColumns().Contains(column))
        {
            // A data cell click makes the clicked column the only selected one, unless it already
            // is.
            GetSelectedColumns().Clear();
            if (column > -1)
            {
                GetSelectedColumns().Add(column);
            }

            hasChanged = true;
        }

        // The cursor moves after the selection so both callbacks below see the final state.
        SetCursorRow(row);
        SetCursorColumn(column);

        // Activation fires on every mouse down on a data cell, including the cell that already had
        // the cursor.
        if (GetOnCellActivated() != null && GetCursorRow() > -1 && GetCursorColumn() > -1)
        {
            GetOnCellActivated()();
        }

        if (cursorChanged | hasChanged)
        {
            this.InvalidateVisual();

            if (cursorChanged)
            {
                GetOnActiveCellChanged()?.Invoke();
            }

            if (hasChanged)
            {
                GetOnSelectionSetChanged()?.Invoke();
            }
        }

        // The toggle test uses the new cursor cell, so a click on another row's box toggles that
        // row; the drag start point is then recorded for OnMouseMove.
        if (IsOnTreeToggle(pt.X, pt.Y, GetCursorColumn(), GetCursorRow()) && GetOnTreeToggleClicked() != null)
        {
            GetOnTreeToggleClicked()(GetCursorRow());
            this.InvalidateVisual();
        }

        // Snap the start point of the drag and drop
        mMousePointLastDragDrop = e.GetPosition(this);
    }

    /// <summary>
    /// Handles the column resizing, the drag start and the hover highlight
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e)
    {
        Point pt = e.GetPosition(this);

        // -1 means no border drag is in progress.
        if (this.mColumnResizing == -1)
        {
            // Standard cursor icons
            if (this.GetResizeColumnAt(pt) > -1)
            {
                // The resize cursor shows whenever the pointer is near a header border.
                this.Cursor = Cursors.SizeWE;
            }
            else
            {
                this.Cursor = Cursors.Arrow;
            }

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // A drag starts only for a column selection, which needs the cursor on the header,
                // after the pointer moves past the threshold on either axis from the recorded
                // press point, and not from a hover button.
                if (GetAllowDrag() && HasSelection() && mMousePointLastDragDrop.HasValue
                    && WpfHelpers.IsBeyondDragThreshold(e.GetPosition(this), mMousePointLastDragDrop.Value, GetDragThreshold(), GetDragThreshold())
                    && !mIsHoverButtonOver)
                {
                    DataObject dragDropObject = new DataObject();

                    // Query for additional data to add to the event
                    if (GetDragDataProvider() != null)
                    {
                        // The provider receives the selected indexes in ascending order, as the
                        // SortedSet enumerates them.
                        var returnObjects = GetDragDataProvider()(GetSelectedColumns().ToList());

                        if (returnObjects != null)
                        {
                            foreach (var dragDropData in returnObjects)
                            {
                                var keyPair = dragDropData as Tuple<string, object>;

                                // String format data return
                                if (keyPair != null)
                                {
                                    // Tuple items are stored under their string format name, so
                                    // drop targets can look them up by that name.
                                    dragDropObject.SetData(keyPair.Item1, keyPair.Item2);
                                }
                                else
                                {
                                    dragDropObject.SetData(dragDropData);
                                }
                            }
                        }
                    }

                    // The column objects themselves, left to right, are always added under their
                    // list type.
                    var columnsDragStartList = new List<DataGridColumn>();

                    foreach (var column in GetSelectedColumns().OrderBy(x => x))
                        columnsDragStartList.Add(mColumns[column]);

                    dragDropObject.SetData(columnsDragStartList);

                    GetOnDragStarting()?.Invoke();

                    // DoDragDrop runs the whole drag before returning, so the completed callback
                    // runs after the drop has ended.
                    DragDrop.DoDragDrop(this, dragDropObject, DragDropEffects.Copy | DragDropEffects.Move);

                    GetOnDragCompleted()?.Invoke();
                }
            }
            else if (GetHoverButtons())
            {
                // Hover tracking runs only without the left button pressed; the old state is kept
                // to repaint only when it changes.
                var currentColumn = mHeaderMouseOver;
                var currentHighlight = mIsHoverButtonOver;

                var hoverColumn = GetHeaderColumnAt(pt);

                if (hoverColumn > -1)
                {
                    mHeaderMouseOver = hoverColumn;
                    mIsHoverButtonOver = GetHoverButtonColumnAt(pt) == hoverColumn;
                }
                else
                {
                    mHeaderMouseOver = -1;
                    mIsHoverButtonOver = false;
                }

                if (mHeaderMouseOver != currentColumn || mIsHoverButtonOver != currentHighlight)
                {
                    InvalidateVisual();
                }
            }

            // Tooltips are updated on every move that is not a resize, pressed or not.
            UpdateToolTip(pt);
        }
        else
        {
            // Column resizing
            double change = pt.X - this.mColumnResizeStartX;
            // The width follows the drag distance from the press, clamped to the column limits,
            // e.g. width 120 dragged 30 pixels right gives 150.
            double potentialWidth = this.mColumnResizeWidth + change;

            NumberUtil.MakeBetween(ref potentialWidth, DataGridColumn.MinWidth, DataGridColumn.MaxWidth);

            if (mColumns[this.mColumnResizing].Width != potentialWidth)
            {
                // Widths are whole pixels, so the clamped value is truncated before it is stored.
                mColumns[this.mColumnResizing].Width = (int)potentialWidth;
            }

            // The extent changes with every step, so the scroll bars and layout are updated during
            // the drag, not only at its end.
            UpdateLayoutState();
            this.ScrollOwner.InvalidateScrollInfo();
            this.InvalidateMeasure();

            // Reports the truncated width on every move, even when it did not change.
            GetOnColumnResizing()?.Invoke(this.mColumnResizing, (int)potentialWidth);
        }

        base.OnMouseMove(e);
    }

    /// <summary>
    /// On mouse up, a resize is ended or a click has been generated
    /// </summary>
    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
        // Ends any capture taken when a border drag started.
        this.ReleaseMouseCapture();

        // The auto scroll stops on any button release.
        mScrollTimerDelta = 0;
        mScrollTimer.Stop();

        if (e.ChangedButton == MouseButton.Left)
        {
            bool menuOpened = false;

            // Ending a resize suppresses the header click below, because it forgets the pressed
            // header.
            if (mColumnResizing > -1)
            {
                // Reports the final width of the dragged column before the resize state is
                // cleared.
                GetOnColumnResized()?.Invoke(mColumnResizing, mColumns[mColumnResizing].Width);
                mHeaderPressed = -1;
                mColumnResizing = -1;
                mColumnResizeStartX = 0;
                mColumnResizeWidth = 0;
            }
            else if (GetHoverButtons())
            {
                // A left release over a hover button opens the header menu, and that suppresses
                // the header click below.
                Point pt = e.GetPosition(this);
                mHeaderMouseOver = GetHeaderColumnAt(pt);
                mIsHoverButtonOver = mHeaderMouseOver > -1 && GetHoverButtonColumnAt(pt) == mHeaderMouseOver;

                if (mHeaderMouseOver > -1 && mIsHoverButtonOver && GetHeaderContextMenu() != null)
                {
                    GetHeaderContextMenu().IsOpen = true;
                    menuOpened = true;
                }
            }

            // The click goes to the header pressed at mouse down, even when the release happens
            // over another column.
            if (mColumnResizing == -1 && !menuOpened && GetOnHeaderClicked() != null && mHeaderPressed > -1)
            {
                GetOnHeaderClicked()(mHeaderPressed);
                mHeaderPressed = -1;
            }
        }
        else if (e.ChangedButton == MouseButton.Right)
        {
            // Commands are asked to re-evaluate their state before either context menu opens.
            CommandManager.InvalidateRequerySuggested();

            // Show Context menu
            if (GetCursorColumn() > -1)
            {
                // Mouse down has already moved the cursor to the right-clicked cell, so the cursor
                // decides between the cell menu and the header menu.
                if (GetCursorRow() > -1 && GetCellContextMenu() != null)
                {
                    GetCellContextMenu().IsOpen = true;
                }
                else if (GetCursorRow() == -1 && GetHeaderContextMenu() != null)
                {
                    GetHeaderContextMenu().IsOpen = true;
                }
            }
        }

        // Clears the drag start so a later move with the button down cannot start a drag without a
        // new press.
        mMousePointLastDragDrop = null;
        base.OnMouseUp(e);
    }

    /// <summary>
    /// Standard action taken when mouse leaves the data grid area
    /// </summary>
    protected override void OnMouseLeave(MouseEventArgs e)
    {
        // Leaving the canvas always hides the cell tooltip.
        mCellToolTip.IsOpen = false;

        // While the header menu is open the hover highlight is kept; the menu's Closed handler
        // recomputes it afterwards.
        if (GetHoverButtons() && (GetHeaderContextMenu() == null || !GetHeaderContextMenu().IsOpen))
        {
            if (mHeaderMouseOver != -1 || mIsHoverButtonOver)
            {
                mHeaderMouseOver = -1;
                mIsHoverButtonOver = false;

                this.InvalidateVisual();
            }
        }
        
        base.OnMouseLeave(e);
    }

    /// <summary>
    /// Implementation of the arrow keys for managing the cursor
    /// and the selection
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
        // Keys are ignored while there are no rows or no columns.
        if (GetRowCount() == 0 || CollectionUtil.IsListNullOrEmpty(mColumns))
            return;
        
        int previousColumn;
        int previousRow = GetCursorRow();
        previousColumn = GetCursorColumn();

        // The count is captured so a change in the selection can be detected after the switch.
        int countSelectedColumns = GetSelectedColumns().Count;

        switch (e.Key)
        {
            case Key.Down:
                // Down with no cursor column starts at column 0 with that column selected; from
                // the header row -1 it moves to row 0, and it stops at the last row.
                if (GetCursorColumn() == -1)
                {
                    SetCursorColumn(0);
                    GetSelectedColumns().Clear();
                    GetSelectedColumns().Add(GetCursorColumn());
                }
                if (GetCursorRow() + 1 <= GetRowCount() - 1)
                {
                    SetCursorRow(GetCursorRow() + 1);
                }
                e.Handled = true;
                break;

            case Key.Up:
                // Up makes sure the cursor column is selected, then moves up a row; from row 0 it
                // reaches the header only when deselection is allowed.
                if (GetCursorColumn() == -1)
                {
                    SetCursorColumn(0);
                }
                if (!GetSelectedColumns().Contains(GetCursorColumn()))
                {
                    GetSelectedColumns().Clear();
                    GetSelectedColumns().Add(GetCursorColumn());
                }
                if (GetCursorRow() - 1 >= 0)
                {
                    SetCursorRow(GetCursorRow() - 1);
                }
                else if (GetAllowDeselect())
                {
                    SetCursorRow(-1);
                }

                e.Handled = true;
                break;

            case Key.Left:
                // Left does nothing at column 0.
                if (GetCursorColumn() - 1 >= 0)
                {
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
                    {
                        // The first Shift+Left with no anchor only makes the cursor column the
                        // anchor and sole selection, without moving.
                        if (this.mLastColumnSelected == -1)
                        {
                            mLastColumnSelected = GetCursorColumn();

                            GetSelectedColumns().Clear();
                            GetSelectedColumns().Add(this.mLastColumnSelected);
                        }
                        else if (GetSelectedColumns().Contains(GetCursorColumn()) && GetCursorColumn() > mLastColumnSelected)
                        {
                            // Shrinking the range: remove the last item
                            GetSelectedColumns().Remove(GetCursorColumn());

                            // When the cursor is right of the anchor, Shift+Left shrinks the range
                            // from the right, e.g. anchor 2, cursor 5, {2,3,4,5} gives cursor 4
                            // and {2,3,4}; otherwise the next column to the left is added.
                            SetCursorColumn(GetCursorColumn() - 1);
                            GetSelectedColumns().Add(GetCursorColumn());
                        }
                        else
                        {
                            SetCursorColumn(GetCursorColumn() - 1);
                            GetSelectedColumns().Add(GetCursorColumn());
                        }
                    }
                    else if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                    {
                        // Control moves the cursor only and leaves the selection as it was.
                        SetCursorColumn(GetCursorColumn() - 1);
                    }
                    else
                    {
                        // A plain arrow selects just the new column and makes it the anchor for
                        // later Shift moves.
                        GetSelectedColumns().Clear();
                        SetCursorColumn(GetCursorColumn() - 1);
                        GetSelectedColumns().Add(GetCursorColumn());
                        mLastColumnSelected = GetCursorColumn();
                    }
                }
                e.Handled = true;
                break;

            case Key.Right:
                // Right mirrors Left, stopping at the last column and shrinking the range from the
                // left side when the cursor is left of the anchor.
                if (GetCursorColumn() + 1 <= mColumns.Count - 1)
                {
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
                    {
                        if (this.mLastColumnSelected == -1)
                        {
                            mLastColumnSelected = GetCursorColumn();

                            GetSelectedColumns().Clear();
                            GetSelectedColumns().Add(this.mLastColumnSelected);
                        }
                        else if (GetSelectedColumns().Contains(GetCursorColumn()) && GetCursorColumn() < mLastColumnSelected)
                        {
                            // Shrinking the range: remove the last item
                            GetSelectedColumns().Remove(GetCursorColumn());

                            SetCursorColumn(GetCursorColumn() + 1);
                            GetSelectedColumns().Add(GetCursorColumn());
                        }
                        else
                        {
                            SetCursorColumn(GetCursorColumn() + 1);
                            GetSelectedColumns().Add(GetCursorColumn());
                        }
                    }
                    else if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                    {
                        SetCursorColumn(GetCursorColumn() + 1);
                    }
                    else
                    {
                        GetSelectedColumns().Clear();
                        SetCursorColumn(GetCursorColumn() + 1);
                        GetSelectedColumns().Add(GetCursorColumn());
                        mLastColumnSelected = GetCursorColumn();
                    }
                }
                e.Handled = true;
                break;

            case Key.PageDown:
                // Moves by one screen of rows, clamped to the last row, e.g. cursor 10, 20 visible
                // rows and 25 rows give 24.
                if (GetCursorRow() + this.mRowsVisible <= GetRowCount() - 1)
                    SetCursorRow(GetCursorRow() + this.mRowsVisible);
                else
                    SetCursorRow(GetRowCount() - 1);

                e.Handled = true;
                break;

            case Key.PageUp:
                // Moves up one screen of rows, clamped to row 0.
                if (GetCursorRow() - this.mRowsVisible >= 0)
                    SetCursorRow(GetCursorRow() - this.mRowsVisible);
                else
                    SetCursorRow(0);

                e.Handled = true;
                break;

            case Key.Home:
                // Home and End move between the first and last data row, keeping the column.
                SetCursorRow(0);
                e.Handled = true;
                break;

            case Key.End:
                SetCursorRow(GetRowCount() - 1);
                e.Handled = true;
                break;

            case Key.Space:
                // Control+Space with deselection allowed moves the cursor from a data cell up to
                // the header, or on the header toggles the cursor column in the selection and
                // drops the range anchor.
                if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && GetAllowDeselect() && GetCursorColumn() > -1)
                {
                    if (GetCursorRow() > -1)
                    {
                        SetCursorRow(-1);
                    }
                    else
                    {
                        if (GetSelectedColumns().Contains(GetCursorColumn()))
                        {
                            GetSelectedColumns().Remove(GetCursorColumn());
                        }
                        else
                        {
                            GetSelectedColumns().Add(GetCursorColumn());
                        }

                        mLastColumnSelected = -1;
                    }
                }
                else if (GetOnCellActivated() != null && GetCursorRow() > -1 && GetCursorColumn() > -1)
                {
                    // Space without Control activates the cursor cell.
                    GetOnCellActivated()();
                }

                e.Handled = true;
                break;
        }

        if (GetCursorRow() != previousRow || GetCursorColumn() != previousColumn)
        {
            // Scrolling repaints through the scroll owner, so the canvas repaints itself only when
            // no scroll was needed.
            if (!this.EnsureCellVisible(GetCursorColumn(), GetCursorRow()))
            {
                this.InvalidateVisual();
            }

            GetOnActiveCellChanged()?.Invoke();
        }

        // A change in the selection count or a move of the cursor column both count as a selection
        // change, even if the set itself stayed the same.
        if (GetSelectedColumns().Count != countSelectedColumns || GetCursorColumn() != previousColumn)
        {
            GetOnSelectionSetChanged()?.Invoke();
        }

        base.OnKeyDown(e);
    }

    /// <summary>
    /// Sets the cursor cell; a row of -1 places the cursor on the column header
    /// </summary>
    public void SetCursor(int column, int row)
    {
        // Targets outside -1 to the last index are ignored without any change or callback.
        if (!NumberUtil.IsBetween(column, -1, mColumns.Count - 1, true, true))
            return;

        if (!NumberUtil.IsBetween(row, -1, GetRowCount() - 1, true, true))
            return;

        // Compared before the cursor is set, so only a real move raises the cursor callback.
        bool cursorChanged = GetCursorRow() != row || !(GetCursorColumn() == column);
        bool hasChanged = false;

        SetCursorColumn(column);
        SetCursorRow(row);

        // When the column is -1 or not selected, the selection is reset; only a header cursor then
        // selects its column, so SetCursor(3, 10) with {1} selected leaves the set empty.
        if (column == -1 || !GetSelectedColumns().Contains(column))
        {
            GetSelectedColumns().Clear();
            if (row == -1 && column > -1 && mColumns.Count > 0)
            {
                GetSelectedColumns().Add(column);
            }

            hasChanged = true;
        }

        // A scroll repaints on its own; otherwise the view is refreshed here.
        if (!this.EnsureCellVisible(column, row))
        {
            RefreshView();
        }

        if (cursorChanged)
        {
            GetOnActiveCellChanged()?.Invoke();
        }

        if (hasChanged)
        {
            GetOnSelectionSetChanged()?.Invoke();
        }
    }

    public bool HasSelection()
    {
        // Column selection counts only while the cursor is on the header row, so with a data cell
        // cursor this is false even if the set is not empty.
        return GetSelectedColumns() != null && GetSelectedColumns().Any() && GetCursorRow() == -1;
    }

    public bool HasMultipleSelection()
    {
        return HasSelection() && GetSelectedColumns().Count > 1;
    }

    public void ClearSelection()
    {
        if (!HasSelection())
            return;

        // Moving the cursor to (-1, -1) clears the set and raises the cursor and selection
        // callbacks through SetCursor.
        SetCursor(-1, -1);
        RefreshView();
    }

    public void ScrollToColumn(int column)
    {
        // The column's left edge goes to the right of the row numbers, which stay at the viewport's
        // left.
        SetHorizontalOffset(GetColumnOffset(column) - mCounterWidth);
    }

    public void ScrollToRow(int row)
    {
        // An offset of row × height puts that row directly under the header, because the header is
        // one row tall in content space.
        SetVerticalOffset(row * GetRowHeight());
    }

    #endregion

    #region Rendering Support Methods

    /// <summary>
    /// Gets the width of the row number column
    /// </summary>
    private double ComputeRowNumberWidth()
    {
        // The strip is as wide as that many zero digits plus 10 pixels, e.g. 1500 rows measure
        // "0000".
        int numLength = mRowCount.ToString().Length;
        return WpfUtil.FormatText(new string('0', numLength), GetTypeface(), GetFontSize(), false, mColorHeaderTextBrush).Width + 10;
    }

    /// <summary>
    /// Gets overall width of the table
    /// </summary>
    public double ComputeTotalWidth()
    {
        // The row-number strip is part of the content width, so scroll offsets include it.
        double width = mCounterWidth;
        for (int i = 0; i <= mColumns.Count - 1; i++)
        {
            width += mColumns[i].Width;
        }

        return width;
    }

    /// <summary>
    /// Gets the left point of a column
    /// </summary>
    public double GetColumnOffset(int column)
    {
        // Content x of a column's left edge: the strip width plus the widths of all earlier
        // columns, e.g. strip 30 and widths 100, 80 give 210 for column 2; column -1 yields the
        // strip width.
        double width = mCounterWidth;

        for (int i = 0; i <= column; i++)
        {
            if (column == i)
                return width;

            width += mColumns[i].Width;
        }

        return width;
    }

    /// <summary>
    /// Returns the index of the column at the x position; with atMargin the
    /// position snaps to the first or last column
    /// </summary>
    public int GetColumnAt(double x, bool atMargin)
    {
        int column = -1;
        // Inside the row-number strip there is no column unless atMargin maps it to column 0.
        if (x < mCounterWidth)
        {
            if (atMargin)
                column = 0;

            return column;
        }

        var start = mCounterWidth;

        for (int i = 0; i <= mColumns.Count - 1; i++)
        {
            var end = start + mColumns[i].Width;

            // Both ends are inclusive, so a border position belongs to the left column, e.g. strip
            // 30 and width 100 put x 130 in column 0.
            if (NumberUtil.IsBetween(x, start, end, true, true))
            {
                column = i;
                break;
            }
            start = end;
        }

        // Past the last column the result is -1, or the last column with atMargin.
        if (column == -1 & atMargin)
            column = mColumns.Count - 1;

        return column;
    }

    /// <summary>
    /// Returns the index of the column whose right border is within the margin of the x position
    /// </summary>
    public int GetColumnNear(double x, int margin)
    {
        int column = -1;
        if (x >= 0)
        {
            var cursor = mCounterWidth;

            for (int i = 0; i <= mColumns.Count - 1; i++)
            {
                // Checks each column's right border in turn; the first border within the margin
                // either side wins, and negative x gives -1.
                cursor += mColumns[i].Width;
                if (NumberUtil.IsBetween(x, cursor - margin, cursor + margin, true, true))
                {
                    column = i;
                    break;
                }
            }
        }

        return column;
    }

    /// <summary>
    /// Gets the column whose border in the header is under the point
    /// </summary>
    private int GetResizeColumnAt(Point p)
    {
        if (!IsInHeader(p))
            return -1;

        // The pointer is converted to content x, and a border counts within 3 pixels either side.
        return this.GetColumnNear(p.X + this.HorizontalOffset, 3 /* Margin */);
    }

    /// <summary>
    /// Gets the header column under the point
    /// </summary>
    private int GetHeaderColumnAt(Point p)
    {
        if (!IsInHeader(p))
            return -1;

        // Content x, without margin snapping, so the strip and the space past the last column give
        // -1.
        return this.GetColumnAt(p.X + this.HorizontalOffset, false);
    }

    private bool IsInHeader(Point p)
    {
        // Both ends inclusive, so y equal to the header height still counts as the header.
        return NumberUtil.IsBetween(p.Y, 0, GetHeaderHeight(), true, true);
    }

    /// <summary>
    /// Gets the header column whose hover button is under the point
    /// </summary>
    private int GetHoverButtonColumnAt(Point p)
    {
        int column = GetHeaderColumnAt(p);
        if (column > -1)
        {
            // The hover button area is the rightmost 16 content pixels of the header column.
            double offset = 16;
            double finish = GetColumnOffset(column) + mColumns[column].Width - offset;

            if (NumberUtil.IsBetween(p.X + this.HorizontalOffset, finish, finish + offset, true, true))
            {
                return column;
            }
        }

        return -1;
    }

    /// <summary>
    /// Gets the row and column of the cell at a point; a row of -1 is the header
    /// </summary>
    private void HitTestCell(double x, double y, out int row, out int column)
    {
        // Rows are counted up from the header's bottom edge, e.g. height 19 and offset 0: y 25
        // gives ceil(0.32) - 1 = 0, while y 10 and y 19 give -1, the header.
        row = (int)Math.Ceiling((y + VerticalOffset - GetHeaderHeight()) / GetRowHeight()) - 1;

        // Check if mouse is over the row numbers
        if (GetShowRowNumbers() && NumberUtil.IsBetween(x, 0, mCounterWidth, true, true))
        {
            // The row-number strip never yields a column.
            column = -1;
        }
        else
        {
            column = GetColumnAt(x + HorizontalOffset, false);
        }

        if (row < mRowsVisibleBegin)
        {
            // Above the first visible row, including the header while scrolled down, the result is
            // the header row.
            row = -1;
        }

        if (!GetAllowDeselect() && row == -1)
        {
            // Without deselection, header hits yield no column either, so the cursor cannot rest
            // on a header.
            column = -1;
        }

        // Below the last row the hit is (-1, -1).
        if (row + 1 > GetRowCount())
        {
            column = -1;
            row = -1;
        }
    }

    /// <summary>
    /// Checks if the point is on the tree toggle of the given cell
    /// </summary>
    private bool IsOnTreeToggle(double x, double y, int column, int row)
    {
        if (row == -1 || !HasTreeToggle(column))
            return false;

        double left = mCounterWidth + 4;
        double size = 13;
        // The toggle box is 13 pixels square, 4 pixels from the left of the first column and centred
        // vertically in the row. The x test adds the horizontal offset, so the box stays at the
        // left edge of the content.
        double top = GetHeaderHeight() + GetRowHeight() * row + (GetRowHeight() - size) / 2;

        // The x test uses content coordinates, so the toggle box tracks the first column's left
        // edge as the view scrolls horizontally.
        return NumberUtil.IsBetween(x + HorizontalOffset, left, left + 13, true, true)
            && NumberUtil.IsBetween(y + VerticalOffset, top, top + size, true, true);
    }

    private bool HasTreeToggle(int column)
    {
        // Tree toggles appear only in column 0, and only while enabled.
        return column == 0 && GetShowTreeToggle();
    }

    /// <summary>
    /// Auto sizes all columns
    /// </summary>
    public void SetAllColumnWidths(int maxWidth)
    {
        // Each column is fitted on its own, then one refresh covers them all.
        for (int i = 0; i < mColumns.Count; i++)
        {
            AutoSizeColumn(i, maxWidth);
        }

        RefreshView();
    }

    /// <summary>
    /// Sizes a column to fit its header and the rows on screen
    /// </summary>
    public void AutoSizeColumn(int column, int maxWidth)
    {
        // Rows sampled run from the first visible row for as many rows as fit in the virtual
        // screen height, capped at the last visible row.
        int rowsOnScreen = (int)(SystemParameters.VirtualScreenHeight / GetRowHeight());
        int lastRow = mRowsVisibleBegin + rowsOnScreen > mRowsVisibleEnd ? mRowsVisibleEnd : mRowsVisibleBegin + rowsOnScreen;

        // The starting width is the emphasized header title plus 4 pixels, or 16 when the column
        // shows an arrow.
        double width = WpfUtil.FormatText(StringUtil.AbbreviateMultilineTextWithEllipsis(mColumns[column].Name), GetTypeface(), GetFontSize(), true, mColorTextBrush).Width
            + (mColumns[column].AdditionalContentType == ArrowKind.None ? 4 : 16);

        for (int row = mRowsVisibleBegin; row <= lastRow; row++)
        {
            var queryResult = new Tuple<string, TextAlignment, Brush, Brush>(string.Empty, TextAlignment.Left, null, null);

            if (GetCellTextProvider() != null)
                queryResult = GetCellTextProvider()(column, row);

            // Each sampled cell adds 5 pixels of padding; the widest header or cell wins.
            double cellWidth = WpfUtil.FormatText(StringUtil.AbbreviateMultilineTextWithEllipsis(queryResult.Item1), GetTypeface(), GetFontSize(), false, mColorTextBrush).Width + 5;

            if (cellWidth > width)
                width = cellWidth;
        }

        int newWidth = (int)width;
        // The width is kept within the column limits, then capped by maxWidth when that is
        // positive; 0 means only the column limits apply.
        NumberUtil.MakeBetween(ref newWidth, DataGridColumn.MinWidth, DataGridColumn.MaxWidth);

        if (maxWidth > 0 && newWidth > maxWidth)
            newWidth = maxWidth;

        // The resizing callback fires only when the width actually changes.
        if (mColumns[column].Width != newWidth)
        {
            mColumns[column].Width = newWidth;
            GetOnColumnResizing()?.Invoke(column, newWidth);
        }
    }

    /// <summary>
    /// Shows the tooltip of the header or cell under the point
    /// </summary>
    private void UpdateToolTip(Point p)
    {
        int row, column;
        HitTestCell(p.X, p.Y, out row, out column);

        // Nothing changes while the pointer stays in the same cell; moving to another cell first
        // closes any open tooltip.
        if (mLastToolTipRow != row || mLastToolTipColumn != column)
        {
            mCellToolTip.IsOpen = false;

            mLastToolTipRow = row;
            mLastToolTipColumn = column;

            // Row-number strip and empty space get no tooltip.
            if (mLastToolTipColumn == -1)
                return;

            if (mLastToolTipRow == -1)
            {
                // Column Header Tooltip
                var headerText = WpfHelpers.AbbreviateFirstLines(mColumns[mLastToolTipColumn].Name);

                // A non-empty abbreviated header name is shown right away.
                if (!string.IsNullOrEmpty(headerText))
                {
                    mCellToolTip.Content = headerText;
                    mCellToolTip.IsOpen = true;
                    return;
                }

                // 16 pixels are reserved when the column shows an arrow or is the hovered header,
                // otherwise 4.
                int padding = (mColumns[mLastToolTipColumn].AdditionalContentType == ArrowKind.None && column != mHeaderMouseOver) ? 4 : 16;
                int maxWidth = mColumns[mLastToolTipColumn].Width - padding;

                if (WpfUtil.FormatText(mColumns[mLastToolTipColumn].Name, GetTypeface(), GetFontSize(), true, mColorTextBrush).Width > maxWidth)
                {
                    // Tooltip text is limited to 150 characters.
                    mCellToolTip.Content = StringUtil.AbbreviateWithEllipsis(mColumns[mLastToolTipColumn].Name, 150);
                    mCellToolTip.IsOpen = true;
                    return;
                }
            }
            else
            {
                // Cell tooltips query the same provider as rendering, with an empty default when
                // none is set.
                Tuple<string, TextAlignment, Brush, Brush> queryResult = new Tuple<string, TextAlignment, Brush, Brush>(string.Empty, TextAlignment.Left, null, null);

                if (GetCellTextProvider() != null)
                    queryResult = GetCellTextProvider()(mLastToolTipColumn, mLastToolTipRow);

                var abbrevString = WpfHelpers.AbbreviateFirstLines(queryResult.Item1);

                // A non-empty abbreviated cell text is shown right away.
                if (!string.IsNullOrEmpty(abbrevString))
                {
                    mCellToolTip.Content = abbrevString;
                    mCellToolTip.IsOpen = true;
                    return;
                }

                int maxWidth = mColumns[mLastToolTipColumn].Width - 4;

                // Determine if tooltip needs popping
                if (WpfUtil.FormatText(queryResult.Item1, GetTypeface(), GetFontSize(), false, mColorTextBrush).Width > maxWidth)
                {
                    // Oversized cell text is limited to 150 characters in the tooltip.
                    mCellToolTip.Content = StringUtil.AbbreviateWithEllipsis(queryResult.Item1, 150);
                    mCellToolTip.IsOpen = true;
                }
            }
        }
    }

    /// <summary>
    /// Shows the resize marker at the left or right border of a column
    /// </summary>
    public void ShowResizeAdorner(int column, bool atRightEdge)
    {
        if (mResizeAdorner == null)
        {
            // Screen x of the column's left border, or its right border when atRightEdge is true.
            double x = GetColumnOffset(column) - HorizontalOffset;

            if (atRightEdge)
                x += GetColumns()[column].Width;

            // The marker is created once and kept until RemoveResizeAdorner, but joins the
            // parent's adorner layer only while its x is within the viewport.
            mResizeAdorner = new ColumnResizeAdorner(this, false, x, null);

            if (NumberUtil.IsBetween(x, 0, mViewport.Width, true, true))
            {
                AdornerLayer.GetAdornerLayer((Visual)this.Parent).Add(mResizeAdorner);
            }
        }
    }

    public void RemoveResizeAdorner()
    {
        if (mResizeAdorner != null)
        {
            // Removes the marker from the parent's adorner layer and clears it so
            // ShowResizeAdorner can create a new one.
            AdornerLayer.GetAdornerLayer((Visual)this.Parent).Remove(mResizeAdorner);
            mResizeAdorner = null;
        }
    }

    protected override void OnDragLeave(DragEventArgs e)
    {
        // A drag leaving the canvas stops auto scrolling and hides the resize marker.
        mScrollTimer.Stop();
        RemoveResizeAdorner();
        e.Handled = true;
    }

    #endregion

    #region Class Methods

    public static int GetTextWidthFactor()
    {
        // Static, so every grid shares the ratio measured in the static constructor.
        return sTextWidthFactor;
    }

    public static void SetTextWidthFactor(int textWidthFactor)
    {
        sTextWidthFactor = textWidthFactor;
    }

    /// <summary>
    /// Searches for the number of characters that fit, with a 1000 character filler text
    /// </summary>
    public static int CountFittingChars(string fontFamilyName, double fontSize, Brush brush)
    {
        // The probe carries the font settings and 1000 dots of filler text into the comparison
        // used by the binary search.
        var probe = new TextWidthProbe();
        probe.fontFamilyName = fontFamilyName;
        probe.fontSize = fontSize;
        probe.brush = brush;
        probe.fillerText = new string('.', 1000);

        // Searches 0 to 1000 characters; a found match counts one more character, and a negative
        // result is turned into an index by bitwise complement.
        int match = HelperUtil.BinarySearch<int>(0, probe.fillerText.Length, 1000, probe.Compare);
        if (match >= 0)
            return match + 1;

        return ~match;
    }

    /// <summary>
    /// Gets the height of a line of text in the font family
    /// </summary>
    public static double GetLineHeight(string fontFamilyName, double fontSize)
    {
        FontFamily fontFamily = new FontFamily(fontFamilyName);
        // Rounded up to whole pixels, e.g. size 11 with a line spacing of 1.2 gives ceil(13.2) =
        // 14.
        return Math.Ceiling(fontSize * fontFamily.LineSpacing);
    }

    #endregion

    /// <summary>
    /// Standard onload event
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // The scroll handler is attached on load, because ScrollOwner is only set once the canvas
        // is placed in a ScrollViewer. It is removed first, so loading again attaches it once.
        ScrollOwner.ScrollChanged -= OnScrollOwnerScrollChanged;
        // Scroll changes repaint the canvas through OnScrollOwnerScrollChanged.
        ScrollOwner.ScrollChanged += OnScrollOwnerScrollChanged;
    }

    /// <summary>
    /// Event for scroll-bar height and width
    /// </summary>
    private void OnScrollOwnerScrollChanged(object sender, ScrollChangedEventArgs scrollChangedEventArgs)
    {
        // Repaints after every change the owner reports, which is how offset changes from
        // SetScrollOffset reach the screen.
        InvalidateVisual();
    }

    private sealed partial class TextWidthProbe
    {
        /// <summary>
        /// Inputs for the width comparison that CountFittingChars passes to the binary search.
        /// </summary>
        public string fillerText;
        public string fontFamilyName;
        public double fontSize;
        public Brush brush;
    }
}
