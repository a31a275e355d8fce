/*
 * Keeps a vertical stack of ProfileFieldControl cards, one per column name, and binds each card to
 * a source Dataset and a ProfileDatasetView supplied through SetSource. Adding, removing,
 * reordering or changing a card's selection is pushed into the backing view. While counts are
 * recomputed the affected cards are marked Pending, and events such as FilteredDatasetUpdated and
 * the profile-columns-changed event tell the owner what changed. SelectProfileFieldControl makes
 * one card the interactive one, and that card is treated as the selected column. A hovered card
 * can be dragged as a Filter onto other cards or onto an external drop target panel. Cancellation
 * tokens and count-update clearing come from delegates the owner sets, and count updates from the
 * backing view are marshalled to the dispatcher thread.
 */
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.FSContracts.Profiling.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using static Morph.CSContracts.Util.WpfUtil;

namespace App.Controls
{
    /// <summary>
    /// Interaction logic for ProfilingSidebarControl.xaml
    /// </summary>
    internal sealed partial class ProfilingSidebarControl : UserControl
    {
        #region Fields

        /// <summary>
        /// Defaults used whenever a card is added without saved settings: the name-only add, the
        /// metadata add, the cell toggle and SetColumnNames. ApplyFilterCollection uses the widths
        /// stored in each filter instead.
        /// </summary>
        private const int DefaultMinimumWidth = 230;
        private const int DefaultValueColumnWidth = 120;
        private const int DefaultCountColumnWidth = 80;

        /// <summary>
        /// The profiling view that filters the data and calculates counts for sourceDataset.
        /// SetSource keeps the two paired, so this is non-null only while sourceDataset is
        /// non-null, and it is handed to every card through ShowField.
        /// </summary>
        private ProfileDatasetView rowViewBackingView;

        /// <summary>
        /// Menu given to each new card as its toolbar menu. SetupContextMenus starts it out as the
        /// sidebar menu. Because it is read when a card is created, later calls to
        /// SetFieldContextMenu don't affect cards that already exist.
        /// </summary>
        private ContextMenu fieldContextMenu;
        private ContextMenu sidebarContextMenu;
        /// <summary>
        /// Items looked up by name inside sidebarContextMenu. Their enabled state is recomputed
        /// each time the menu opens.
        /// </summary>
        private MenuItem clearColumnsMenuItem;
        private MenuItem clearAllMenuItem;

        /// <summary>
        /// Owner-supplied check that gates the clear-columns menu item; while it is unset the item
        /// stays disabled.
        /// </summary>
        private Func<bool> sidebarContextCheckDatasetNotNull;

        /// <summary>
        /// Owner-supplied action run by the clear-columns menu item, whereas the clear-all item
        /// calls RemoveAllColumns in this control.
        /// </summary>
        private Action sidebarContextClearAll;

        /// <summary>
        /// Null means no data is loaded; IsEmpty and UpdateState depend on this field alone.
        /// </summary>
        private Dataset sourceDataset = null;

        /// <summary>
        /// Shown in errorMessageView when SetSource receives a null dataset. It can be replaced
        /// through SetReportFailureMessage before that call.
        /// </summary>
        private string reportFailureMessage = "Analysis failed. You may need to change the following Settings: Profiling Analysis Threshold, Profiling Distinct Limit and Profiling Case Sensitive.";

        /// <summary>
        /// The single insertion marker shown while dragging over cards. It is null when no marker
        /// is shown, so at most one is added until RemoveInsertAdorner clears it.
        /// </summary>
        private ColumnResizeAdorner insertAdorner = null;

        /// <summary>
        /// External panel that is shown while a card is being dragged. SetDropTarget attaches its
        /// drag handlers.
        /// </summary>
        private DropTargetPanel dropTarget;

        /// <summary>
        /// Owner-supplied factory for a CancellationTokenSource used by count updates. When it is
        /// unset, GetUpdateCountsCancellationToken falls back to CancellationToken.None.
        /// </summary>
        private Func<CancellationTokenSource> updateCountsTokenSourceSet;

        /// <summary>
        /// Owner-supplied action that clears the current count update. It runs before each change
        /// that starts a new update.
        /// </summary>
        private Action updateCountsProgressClearToken;

        /// <summary>
        /// Backing delegates for events that are exposed through Add/Remove method pairs rather
        /// than through event declarations.
        /// </summary>
        private EventHandler profileColumnSortChanged;
        private EventHandler profileColumnWidthChanged;
        private EventHandler profileColumnsChanged;

        #endregion Fields
        #region Constructors

        public ProfilingSidebarControl()
        {
            // The named XAML elements must exist before SetupContextMenus looks up its resource
            // and before the scroll viewer's timer is created.
            InitializeComponent();

            SetupContextMenus();

            // Creates the timer that the drag overrides below drive through EnableAutoScroll,
            // DisableAutoScroll and UpdateScrollDirectionFromDrag.
            scrollViewer.CreateAutoScrollTimer();
        }
        #endregion Constructors
        #region Methods

        #region Public

        /// <summary>
        /// True whenever no dataset is loaded, even if cards are still in the stack.
        /// </summary>
        public bool IsEmpty()
        {
            return sourceDataset == null;
        }

        /// <summary>
        /// Builds a card, binds it to the current source and backing view, wires all its events,
        /// appends it to the end of the stack and makes it the selected card. It raises no
        /// profile-columns-changed or dataset event itself; callers decide which to raise.
        /// </summary>
        public ProfileFieldControl AddColumnView(string name, FilterSortColumn sortBy, SortOrderWithNone order, int width, int valueColumnWidth, int countColumnWidth)
        {
            var view = new ProfileFieldControl();
            view.ShowField(name, sourceDataset, rowViewBackingView);
            view.ApplySortFromFilter(sortBy, order);
            view.Width = width;
            view.ValueColumnWidth = valueColumnWidth;
            view.CountColumnWidth = countColumnWidth;

            // Every handler attached here is detached again in RemoveFieldView. Keep the two lists
            // in step so that a removed card stops calling into this control.
            view.AddContentChanged(ProfileFieldControl_RemoveButtonPressed);
            view.AddPreviewMouseDown(ProfileFieldControl_PreviewMouseDown);
            view.AddSelectionChanged(ProfileFieldControl_SelectionChanged);
            view.AddSortChanged(ProfileFieldControl_SortingChanged);
            view.AddResizeCompleted(ProfileFieldControl_WidthChanged);
            view.AddMouseHover(SidebarControl_MouseHover);

            view.DragLeave += SidebarControl_DragLeave;
            view.DragOver += SidebarControl_DragOver;
            view.Drop += SidebarControl_Drop;
            view.ToolbarMenu = GetFieldContextMenu();

            stackPanel.Children.Add(view);

            // With no dataset loaded, the card keeps its initial ViewState until SetSource sets
            // it. A name not found in the dataset is treated as a calculated field, which
            // MarkFieldViewsPending and MarkFieldViewsReady leave alone.
            if (sourceDataset != null)
            {
                var sourceField = sourceDataset.FindField(name);
                view.ViewState = OptionExt.IsNone(sourceField) ? ViewState.CalculatedField : ViewState.Ready;
            }

            // Runs after the card is in the stack, because selection enumerates the stack's cards
            // and scrolls the new one into view.
            SelectProfileFieldControl(view);
            UpdateState();

            return view;
        }

        /// <summary>
        /// Does nothing when no card has that name.
        /// </summary>
        public void RemoveColumnView(string name)
        {
            var fv = FindColumnView(name);
            if (fv != null)
            {
                RemoveColumnView(fv);
            }
        }

        /// <summary>
        /// The card leaves the stack first, then its ProfileFieldView is removed from the backing
        /// view. If that removal is cancelled, the exception is swallowed and the card stays gone
        /// without any events being raised.
        /// </summary>
        public void RemoveColumnView(ProfileFieldControl v)
        {
            // Clears the running count update before the removal starts a new one with a fresh
            // token.
            UpdateCountsIfAffectsFilterCanceling();
            RemoveFieldView(v);

            if (rowViewBackingView != null && v.CurrentView != null)
            {
                try
                {
                    // Asked before the removal: if this column's filter shapes the filtered rows,
                    // the counts on every other card change too. So they are all marked Pending
                    // and the filtered-dataset event is raised afterwards.
                    var updateAll = v.CurrentView.AffectsFilteredDataset();
                    if (updateAll)
                    {
                        MarkFieldViewsPending();
                    }

                    rowViewBackingView.RemoveProfileFieldView(v.CurrentView, GetUpdateCountsCancellationToken());
                    OnProfileColumnsChanged(EventArgs.Empty);
                    if (updateAll)
                    {
                        OnFilteredDatasetUpdated(rowViewBackingView.FilteredDataset);
                    }
                }
                catch (OperationCanceledException) { }
            }
        }

        /// <summary>
        /// Same flow as removing a single card, except the backing view itself reports whether the
        /// filtered rows changed. UpdateState and AllProfileColumnsRemoved run even when no dataset
        /// is loaded.
        /// </summary>
        public void RemoveAllColumns()
        {
            UpdateCountsIfAffectsFilterCanceling();
            RemoveAllFieldViews();

            if (rowViewBackingView != null)
            {
                try
                {
                    var updateAll = rowViewBackingView.RemoveAllProfileFieldViews(GetUpdateCountsCancellationToken());
                    OnProfileColumnsChanged(EventArgs.Empty);
                    if (updateAll)
                    {
                        OnFilteredDatasetUpdated(rowViewBackingView.FilteredDataset);
                    }
                }
                catch (OperationCanceledException) { }
            }

            UpdateState();
            OnAllProfileColumnsRemoved(EventArgs.Empty);
        }

        /// <summary>
        /// Only detaches the cards from the UI. Unlike RemoveAllColumns, it leaves the backing
        /// view's field views in place and raises no events.
        /// </summary>
        public void RemoveAllFieldViews()
        {
            // The list is copied before iterating because RemoveFieldView changes
            // stackPanel.Children, which FieldViews enumerates lazily.
            var children = new List<ProfileFieldControl>(FieldViews());
            for (int i = children.Count - 1; i >= 0; --i)
            {
                RemoveFieldView(children[i]);
            }
        }
        /// <summary>
        /// Takes the card out of the stack and unhooks exactly the handlers that AddColumnView
        /// attached.
        /// </summary>
        private void RemoveFieldView(ProfileFieldControl child)
        {
            stackPanel.Children.Remove(child);

            child.RemoveContentChanged(ProfileFieldControl_RemoveButtonPressed);
            child.RemovePreviewMouseDown(ProfileFieldControl_PreviewMouseDown);
            child.RemoveSelectionChanged(ProfileFieldControl_SelectionChanged);
            child.RemoveSortChanged(ProfileFieldControl_SortingChanged);
            child.RemoveResizeCompleted(ProfileFieldControl_WidthChanged);
            child.RemoveMouseHover(SidebarControl_MouseHover);
            child.DragLeave -= SidebarControl_DragLeave;
            child.DragOver -= SidebarControl_DragOver;
            child.Drop -= SidebarControl_Drop;
        }

        /// <summary>
        /// Adding a new card raises DatasetUpdated. An existing card is only selected, which raises
        /// at most a selection change.
        /// </summary>
        public void AddOrSelectColumnAndShowCounts(string name)
        {
            var fv = FindColumnView(name);
            if (fv == null)
            {
                AddColumnView(name, default(FilterSortColumn), default(SortOrderWithNone), DefaultMinimumWidth, DefaultValueColumnWidth, DefaultCountColumnWidth);
                OnDatasetUpdated(EventArgs.Empty);
            }
            else
            {
                SelectProfileFieldControl(fv);
            }
        }

        /// <summary>
        /// Unlike the name-only overload, this also pushes the metadata filter's selection into the
        /// card and applies it, whether the card is new or already existed.
        /// </summary>
        public void AddOrSelectColumnAndShowCounts(TableMetadataFilter metadataFilter)
        {
            var fv = FindColumnView(metadataFilter.GetName());
            if (fv == null)
            {
                fv = AddColumnView(metadataFilter.GetName(), default(FilterSortColumn), default(SortOrderWithNone), DefaultMinimumWidth, DefaultValueColumnWidth, DefaultCountColumnWidth);
                OnDatasetUpdated(EventArgs.Empty);
            }
            else
            {
                SelectProfileFieldControl(fv);
            }

            // Replaces the card's selection mode with a table-metadata selection built from the
            // filter's selection and selection mode.
            fv.SetSelectionMode(Morph.FSContracts.Profiling.Views.SelectionMode.NewTableMetadataSelection(metadataFilter.GetSelection(), metadataFilter.GetSelectionMode()));

            // A true result from ApplyChanges is treated as the filtered rows having changed. If
            // no backing view is loaded, the event carries null.
            if (fv.ApplyChanges())
            {
                OnFilteredDatasetUpdated(rowViewBackingView?.FilteredDataset);
            }

            OnProfileColumnsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Selects or unselects one cell in the backing view, then applies the change to that
        /// column's card, adding the card first if needed. Nothing happens without a backing view
        /// or when either id is negative.
        /// </summary>
        public void ToggleCellViewCellSelectionAndShowCounts(string name, int rowID, int columnNumberID, bool isControlDown)
        {
            if (rowViewBackingView == null || rowID < 0 || columnNumberID < 0)
            {
                return;
            }

            var fv = FindColumnView(name);
            if (fv == null)
            {
                fv = AddColumnView(name, default(FilterSortColumn), default(SortOrderWithNone), DefaultMinimumWidth, DefaultValueColumnWidth, DefaultCountColumnWidth);
                OnDatasetUpdated(EventArgs.Empty);
            }

            // With Control held the cell is unselected; otherwise it is selected.
            if (isControlDown)
            {
                rowViewBackingView.Select(DatasetSelectionMode.NewUnselect(rowID, columnNumberID));
            }
            else
            {
                rowViewBackingView.Select(DatasetSelectionMode.NewSelect(rowID, columnNumberID));
            }

            if (fv.ApplyChanges())
            {
                OnFilteredDatasetUpdated(rowViewBackingView.FilteredDataset);
            }

            OnProfileColumnsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// True only when the card exists, is Ready (not Pending and not a calculated field), and
        /// its applied selected cells include the cell. Selection changes that have not been
        /// applied yet don't count.
        /// </summary>
        public bool IsCellSelected(string name, Cell cell)
        {
            if (rowViewBackingView == null || cell == null)
            {
                return false;
            }

            var v = FindColumnView(name);
            if (v == null || v.ViewState != ViewState.Ready)
            {
                return false;
            }

            var appliedSelectedCells = v.CurrentView.GetAppliedSelectedCells();
            return !CollectionUtil.IsListNullOrEmpty(appliedSelectedCells) && appliedSelectedCells.Contains(cell);
        }

        /// <summary>
        /// Makes the given card the only interactive one and scrolls it into view.
        /// SelectedColumnNameChanged is raised only when a different card was interactive before.
        /// </summary>
        private void SelectProfileFieldControl(ProfileFieldControl view)
        {
            // Read before any flag changes. FindSelectedProfileFieldControl uses SingleOrDefault,
            // so the other cards are all cleared before the target is set.
            var oldSelection = FindSelectedProfileFieldControl();
            foreach (var v in FieldViews().Except(new[] { view }))
            {
                v.IsInteractive = false;
            }

            view.IsInteractive = true;
            view.BringIntoView();

            if (oldSelection != view)
            {
                OnSelectedColumnNameChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Brings the cards in line with the given names. Missing names are appended with the
        /// default sort and widths, then cards whose names are absent are removed; existing cards
        /// are not reordered. Example: cards A,B with names B,C gives C added, A removed, and a
        /// stack of B,C.
        /// </summary>
        public void SetColumnNames(List<string> names)
        {
            // Snapshot taken before both loops, so cards added in the first loop are never
            // candidates for removal in the second.
            var oldNames = ColumnNames();

            var anyModifications = false;

            foreach (var name in names)
            {
                if (!oldNames.Contains(name))
                {
                    AddColumnView(name, default(FilterSortColumn), default(SortOrderWithNone), DefaultMinimumWidth, DefaultValueColumnWidth, DefaultCountColumnWidth);
                    anyModifications = true;
                }
            }

            foreach (var name in oldNames)
            {
                if (!names.Contains(name))
                {
                    RemoveColumnView(name);
                    anyModifications = true;
                }
            }

            if (anyModifications)
            {
                UpdateState();
                OnProfileColumnsChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Switches the data source. The old backing view's count event is unhooked first so it can
        /// no longer update the cards. A null dataset also drops the backing view, whatever view is
        /// passed.
        /// </summary>
        public void SetSource(Dataset dataset, ProfileDatasetView view)
        {
            if (rowViewBackingView != null)
            {
                rowViewBackingView.ProfileFieldViewCountsUpdated -= RowView_ProfileFieldViewCountsUpdated;
            }

            sourceDataset = dataset;
            if (sourceDataset != null)
            {
                rowViewBackingView = view;
                rowViewBackingView.ProfileFieldViewCountsUpdated += RowView_ProfileFieldViewCountsUpdated;
            }
            else
            {
                rowViewBackingView = null;
            }

            // With no dataset, the failure message is shown. Otherwise every existing card is
            // re-checked against the new dataset.
            if (IsEmpty())
            {
                errorMessageView.Text = GetReportFailureMessage();
            }
            else
            {
                foreach (var v in FieldViews())
                {
                    // Columns not found in the new dataset become calculated fields and lose their
                    // selection. Columns that are found are rebound to the new source and view
                    // through ShowField.
                    if (OptionExt.IsNone(sourceDataset.FindField(v.ColumnName)))
                    {
                        v.ViewState = ViewState.CalculatedField;
                        v.ClearSelection();
                    }
                    else
                    {
                        v.ViewState = ViewState.Ready;
                        v.ShowField(v.ColumnName, sourceDataset, rowViewBackingView);
                    }
                }
            }

            UpdateState();
        }

        /// <summary>
        /// Auto-scroll runs only while a drag is inside this control.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs e)
        {
            scrollViewer.EnableAutoScroll();
            base.OnDragEnter(e);
        }

        protected override void OnDragLeave(DragEventArgs e)
        {
            scrollViewer.DisableAutoScroll();
            base.OnDragLeave(e);
        }

        protected override void OnPreviewDragOver(DragEventArgs e)
        {
            // A drag that carries no Filter skips both scroll-direction tracking and the base
            // handling.
            if (!e.Data.GetDataPresent(typeof(Filter)))
            {
                return;
            }

            scrollViewer.UpdateScrollDirectionFromDrag(e);
            base.OnPreviewDragOver(e);
        }

        /// <summary>
        /// Hovering over a card starts a move drag of a filter built from that card. DoDragDrop
        /// returns only when the drag ends, so DragEnd then hides the external drop target.
        /// </summary>
        private void SidebarControl_MouseHover(object sender, EventArgs e)
        {
            var card = (ProfileFieldControl)sender;
            DragStart();
            DragDrop.DoDragDrop(card, card.BuildFilter(false), DragDropEffects.Move);
            DragEnd();
        }

        /// <summary>
        /// Card-level drag handlers pass the card under the pointer to the shared drag-over and
        /// drop routines.
        /// </summary>
        private void SidebarControl_DragOver(object sender, DragEventArgs e)
        {
            DragOverFieldView((ProfileFieldControl)sender, e);
        }

        private void SidebarControl_DragLeave(object sender, DragEventArgs e)
        {
            RemoveInsertAdorner();
        }

        private void SidebarControl_Drop(object sender, DragEventArgs e)
        {
            DropOnFieldView((ProfileFieldControl)sender, e);
        }

        /// <summary>
        /// Moves a card to a new index in the stack. Returns false when the card is not in the
        /// stack or the index is past the last position. The index is checked against the count
        /// before removal, so with three cards the valid targets are 0 to 2, and moving the card at
        /// 0 to 2 makes it last.
        /// </summary>
        public bool ChangeOrdering(ProfileFieldControl fv, int index)
        {
            var oldIndex = stackPanel.Children.IndexOf(fv);
            if (oldIndex == -1 || index > stackPanel.Children.Count - 1)
            {
                return false;
            }

            stackPanel.Children.RemoveAt(oldIndex);
            stackPanel.Children.Insert(index, fv);
            return true;
        }

        /// <summary>
        /// A marker is created only when none exists. Later calls for another card or side keep the
        /// existing marker until RemoveInsertAdorner runs.
        /// </summary>
        public void SetInsertAdornerPosition(ProfileFieldControl fv, bool after)
        {
            if (insertAdorner == null)
            {
                insertAdorner = new ColumnResizeAdorner(fv, after, 0d, null);

                fv.BringIntoView();
                AdornerLayer.GetAdornerLayer(this).Add(insertAdorner);
            }
        }

        public void RemoveInsertAdorner()
        {
            if (insertAdorner != null)
            {
                AdornerLayer.GetAdornerLayer(this).Remove(insertAdorner);
                insertAdorner = null;
            }
        }

        /// <summary>
        /// A drag over the scroll viewer itself, rather than over a card, is treated as a drag over
        /// the last card; LastOrDefault passes null when there are no cards.
        /// </summary>
        private void rootGrid_DragOver(object sender, DragEventArgs e)
        {
            if (ReferenceEquals(WpfUtil.ObjectFromPoint(this, e.GetPosition(this)), scrollViewer))
            {
                DragOverFieldView(FieldViews().LastOrDefault(), e);
            }
        }

        private void rootGrid_DragLeave(object sender, DragEventArgs e)
        {
            RemoveInsertAdorner();
        }

        /// <summary>
        /// A drop that reaches the root grid is directed at the last card, or at null when there
        /// are no cards.
        /// </summary>
        private void rootGrid_Drop(object sender, DragEventArgs e)
        {
            DropOnFieldView(FieldViews().LastOrDefault(), e);
        }

        /// <summary>
        /// Any mouse press on the grid gives keyboard focus back to the selected card, if there is
        /// one.
        /// </summary>
        private void rootGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            FindSelectedProfileFieldControl()?.Focus();
        }

        /// <summary>
        /// The sidebar menu opens only when the right button is released directly over the scroll
        /// viewer, the grid or the no-columns text, so not over a card.
        /// </summary>
        private void rootGrid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Right)
            {
                var over = Mouse.DirectlyOver;
                if (over == scrollViewer || over == rootGrid || over == noColumnsTextBlock)
                {
                    sidebarContextMenu.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// Shows the drop hint with one of two resource strings and hides the no-columns text.
        /// HideDropMessage restores that text through UpdateState.
        /// </summary>
        public void ShowDropMessage(bool primaryMessage)
        {
            dropMessagePanel.SetText(primaryMessage ? ResourceStrings.GetString(1641159585) : ResourceStrings.GetString(1641165712));
            dropMessagePanel.SetShowBorder(false);
            SetVisibility(true, dropMessagePanel);
            SetVisibility(false, noColumnsTextBlock);
            Panel.SetZIndex(dropMessagePanel, 0);
        }

        public void HideDropMessage()
        {
            SetVisibility(false, dropMessagePanel);
            UpdateState();
        }

        private void SetDropMessageBorder(bool show)
        {
            dropMessagePanel.SetShowBorder(show);
        }

        /// <summary>
        /// The border is highlighted only when DragDetectColumns accepts the drag.
        /// </summary>
        private void dropMessagePanel_DragEnter(object sender, DragEventArgs e)
        {
            if (DragDetectColumns(sender, e))
            {
                SetDropMessageBorder(true);
            }
        }

        private void dropMessagePanel_DragLeave(object sender, DragEventArgs e)
        {
            SetDropMessageBorder(false);
        }

        /// <summary>
        /// Marked handled so that parent elements don't process this drag again.
        /// </summary>
        private void dropMessagePanel_DragOver(object sender, DragEventArgs e)
        {
            DragDetectColumns(sender, e);
            e.Handled = true;
        }

        public DropTargetPanel GetDropTarget()
        {
            return dropTarget;
        }

        /// <summary>
        /// Moves the four drag handlers from the previous panel to the new one and starts the new
        /// panel hidden. Passing null just detaches the handlers.
        /// </summary>
        public void SetDropTarget(DropTargetPanel target)
        {
            if (dropTarget != null)
            {
                dropTarget.DragEnter -= dropTarget_DragEnter;
                dropTarget.DragLeave -= dropTarget_DragLeave;
                dropTarget.DragOver -= dropTarget_DragOver;
                dropTarget.Drop -= dropTarget_Drop;
            }

            dropTarget = target;
            if (dropTarget != null)
            {
                dropTarget.DragEnter += dropTarget_DragEnter;
                dropTarget.DragLeave += dropTarget_DragLeave;
                dropTarget.DragOver += dropTarget_DragOver;
                dropTarget.Drop += dropTarget_Drop;
                dropTarget.SetText(ResourceStrings.GetString(1641165795));
                SetVisibility(false, dropTarget);
            }
        }

        /// <summary>
        /// Shows the external drop target, without a highlight, for the length of a drag. When the
        /// target sits in a Grid, its z-index is set to 1, above the 0 that ShowDropMessage gives
        /// the drop message panel.
        /// </summary>
        public void DragStart()
        {
            if (dropTarget != null)
            {
                dropTarget.SetShowBorder(false);
                SetVisibility(true, dropTarget);
                if (dropTarget.Parent is Grid)
                {
                    Panel.SetZIndex(dropTarget, 1);
                }
            }
        }

        public void DragEnd()
        {
            if (dropTarget != null)
            {
                SetVisibility(false, dropTarget);
            }
        }

        private void SetDropTargetBorder(bool show)
        {
            if (dropTarget != null)
            {
                dropTarget.SetShowBorder(show);
            }
        }

        /// <summary>
        /// Same pattern as the drop message panel, but checked through DragDetectDropTarget.
        /// </summary>
        private void dropTarget_DragEnter(object sender, DragEventArgs e)
        {
            if (DragDetectDropTarget(sender, e))
            {
                SetDropTargetBorder(true);
            }
        }

        private void dropTarget_DragLeave(object sender, DragEventArgs e)
        {
            SetDropTargetBorder(false);
        }

        private void dropTarget_DragOver(object sender, DragEventArgs e)
        {
            DragDetectDropTarget(sender, e);
            e.Handled = true;
        }

        /// <summary>
        /// Column names are compared with ==, so the comparison is ordinal and case-sensitive.
        /// </summary>
        public bool ContainsColumn(string name)
        {
            return FieldViews().Any(v => v.ColumnName == name);
        }

        /// <summary>
        /// Names are returned in the current stack order.
        /// </summary>
        public List<string> ColumnNames()
        {
            return FieldViews().Select(v => v.ColumnName).ToList();
        }

        public string SelectedColumnName()
        {
            return FindSelectedProfileFieldControl()?.ColumnName;
        }

        public bool HasActiveFilters()
        {
            return FieldViews().Any(IsFilterActive);
        }

        /// <summary>
        /// True only when two or more cards have an active filter.
        /// </summary>
        public bool HasMultipleColumnsWithActiveFilters()
        {
            return FieldViews().Count(IsFilterActive) > 1;
        }

        public string GetReportFailureMessage()
        {
            return reportFailureMessage;
        }

        public void SetReportFailureMessage(string message)
        {
            reportFailureMessage = message;
        }

        public string GetNoColumnsText()
        {
            return noColumnsTextBlock.Text;
        }

        public void SetNoColumnsText(string text)
        {
            noColumnsTextBlock.Text = text;
        }

        public ContextMenu GetFieldContextMenu()
        {
            return fieldContextMenu;
        }

        public void SetFieldContextMenu(ContextMenu menu)
        {
            fieldContextMenu = menu;
        }

        public Func<bool> GetSidebarContextCheckDatasetNotNull()
        {
            return sidebarContextCheckDatasetNotNull;
        }

        public void SetSidebarContextCheckDatasetNotNull(Func<bool> check)
        {
            sidebarContextCheckDatasetNotNull = check;
        }

        public Action GetSidebarContextClearAll()
        {
            return sidebarContextClearAll;
        }

        public void SetSidebarContextClearAll(Action clearAll)
        {
            sidebarContextClearAll = clearAll;
        }

        #endregion Public
        #region Protected

        /// <summary>
        /// Returns only the cards, skipping any other children of the stack. It is evaluated
        /// lazily, so copy it before changing stackPanel.Children while iterating.
        /// </summary>
        protected IEnumerable<ProfileFieldControl> FieldViews()
        {
            return stackPanel.Children.OfType<ProfileFieldControl>();
        }
        /// <summary>
        /// Null when no card is interactive; SingleOrDefault throws if more than one is.
        /// </summary>
        protected ProfileFieldControl FindSelectedProfileFieldControl()
        {
            return FieldViews().SingleOrDefault(v => v.IsInteractive);
        }
        /// <summary>
        /// Null when no card has the name; SingleOrDefault throws if two cards share it.
        /// </summary>
        private ProfileFieldControl FindColumnView(string name)
        {
            return FieldViews().SingleOrDefault(v => v.ColumnName == name);
        }

        /// <summary>
        /// Matches cards by reference to their ProfileFieldView instance.
        /// </summary>
        private ProfileFieldControl FindMatchingColumnView(ProfileFieldView view)
        {
            return FieldViews().SingleOrDefault(v => ReferenceEquals(v.CurrentView, view));
        }

        #endregion Protected
        #region Private

        /// <summary>
        /// Three outcomes: with no dataset only the error message shows; a dataset with cards shows
        /// the scroll viewer; a dataset without cards shows the no-columns text.
        /// </summary>
        private void UpdateState()
        {
            SetVisibility(IsEmpty(), errorMessageView);

            if (!IsEmpty())
            {
                var hasColumns = !CollectionUtil.IsEnumerableNullOrEmpty(FieldViews());

                SetVisibility(hasColumns, scrollViewer);
                SetVisibility(!hasColumns, noColumnsTextBlock);
            }
            else
            {
                SetVisibility(false, scrollViewer, noColumnsTextBlock);
            }
        }

        /// <summary>
        /// The sidebar menu comes from the XAML resources and also becomes the initial field menu,
        /// so both menus start out as the same instance.
        /// </summary>
        private void SetupContextMenus()
        {
            sidebarContextMenu = (ContextMenu)FindResource("sidebarContextMenu");

            clearColumnsMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(sidebarContextMenu, "clearColumnsMenuItem");
            clearAllMenuItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(sidebarContextMenu, "clearAllMenuItem");

            SetFieldContextMenu(sidebarContextMenu);
        }

        /// <summary>
        /// Recomputed each time the menu opens: clear-columns needs the owner's check to return
        /// true, and clear-all needs at least one card.
        /// </summary>
        private void sidebarContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            WpfUtil.EnableControls(sidebarContextCheckDatasetNotNull != null && sidebarContextCheckDatasetNotNull(), clearColumnsMenuItem);
            WpfUtil.EnableControls(FieldViews().Any(), clearAllMenuItem);
        }

        private void clearColumnsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            sidebarContextClearAll?.Invoke();
        }

        private void clearAllMenuItem_Click(object sender, RoutedEventArgs e)
        {
            RemoveAllColumns();
        }

        /// <summary>
        /// Calculated-field cards keep their state because they have no counts to recompute.
        /// </summary>
        private void MarkFieldViewsPending()
        {
            foreach (var v in FieldViews())
            {
                if (v.ViewState != ViewState.CalculatedField)
                {
                    v.ViewState = ViewState.Pending;
                }
            }
        }

        /// <summary>
        /// Also refreshes each card's grid. It is called where Apply returns false.
        /// </summary>
        private void MarkFieldViewsReady()
        {
            foreach (var v in FieldViews())
            {
                if (v.ViewState != ViewState.CalculatedField)
                {
                    v.ViewState = ViewState.Ready;
                    v.RefreshGrid();
                }
            }
        }

        #endregion Private

        #region Sidebar State

        /// <summary>
        /// Snapshot of every card as a filter, in stack order, built with BuildFilter(true); drags
        /// pass false instead.
        /// </summary>
        public FilterCollection FilterCollection()
        {
            var filters = new FilterCollection();
            foreach (var v in FieldViews())
            {
                filters.Add(v.BuildFilter(true));
            }

            return filters;
        }

        /// <summary>
        /// Restores a saved state. It clears the stack without telling the backing view, re-adds
        /// one card per filter in order with its sort and widths, re-selects its values, and
        /// applies them all in one call. The last card added ends up selected.
        /// </summary>
        public void ApplyFilterCollection(FilterCollection filters)
        {
            RemoveAllFieldViews();

            var viewsToApply = new List<ProfileFieldView>();

            foreach (var filter in filters)
            {
                var sidebarView = AddColumnView(filter.ColumnName, filter.SortColumn, filter.SortOrder, filter.Width, filter.ValueColumnWidth, filter.CountColumnWidth);
                // Cards without a CurrentView get no selection and are left out of the apply.
                if (sidebarView.CurrentView != null)
                {
                    sidebarView.SelectMatchingRows(filter.Values);

                    viewsToApply.Add(sidebarView.CurrentView);
                }
            }

            MarkFieldViewsPending();

            if (rowViewBackingView != null)
            {
                try
                {
                    // The counts that Apply works out set the cards Ready again as they arrive; when
                    // the rows did not change, the cards are also set Ready here.
                    if (!rowViewBackingView.Apply(viewsToApply.ToArray(), GetUpdateCountsCancellationToken()))
                    {
                        foreach (var sidebarView in FieldViews())
                        {
                            sidebarView.UpdateSortIndicators();
                        }

                        MarkFieldViewsReady();
                    }

                    OnFilteredDatasetUpdated(rowViewBackingView.FilteredDataset);
                }
                catch (OperationCanceledException) { }
            }
        }

        #endregion Sidebar State

        #region Profile FieldView Updating

        /// <summary>
        /// Dispatcher.Invoke runs the helper on the control's dispatcher thread and blocks the
        /// raising thread until it finishes, so cards are only touched on that thread.
        /// </summary>
        private void RowView_ProfileFieldViewCountsUpdated(object sender, ProfileFieldViewEventArgs e)
        {
            Dispatcher.Invoke(() => RowView_ProfileFieldViewCountsUpdatedHelper(e));
        }

        #endregion Profile FieldView Updating
        #region Profile FieldView Actions

        /// <summary>
        /// Selects the card that was pressed and reports the selected column to the owner.
        /// </summary>
        private void ProfileFieldControl_PreviewMouseDown(object sender, EventArgs e)
        {
            SelectProfileFieldControl((ProfileFieldControl)sender);
            OnSelectedColumnNameChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Reached through the card's content-changed event. ProfileColumnWasRemoved is raised with
        /// the card's own event args.
        /// </summary>
        private void ProfileFieldControl_RemoveButtonPressed(object sender, EventArgs e)
        {
            RemoveColumnView((ProfileFieldControl)sender);
            UpdateState();
            OnProfileColumnWasRemoved(e);
        }

        /// <summary>
        /// When the selection of a column changes, the changed columns are applied to the dataset.
        /// If more than one column changed, the user chooses whether to apply only the current one.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProfileFieldControl_SelectionChanged(object sender, EventArgs e)
        {
            // Clears the running count update before gathering changes.
            UpdateCountsIfAffectsFilterCanceling();
            var view = (ProfileFieldControl)sender;
            if (rowViewBackingView != null)
            {
                // Collects every card with an applicable, pending selection change, not just the
                // sender. Example: if cards A and B both have unapplied edits, both are collected
                // and the user is asked which to apply.
                var toUpdate = FieldViews().Where(IsSelectionApplicable).Where(HasPendingSelectionChange).ToList();
                if (!CollectionUtil.IsListNullOrEmpty(toUpdate))
                {
                    if (toUpdate.Count > 1)
                    {
                        // Any choice other than Cancel or ApplyCurrent falls through the switch
                        // and keeps every collected card.
                        switch (MainWindow.GetMultipleSortConfirmation(Window.GetWindow(this)))
                        {
                            //Cancel
                            case MultipleSortChoice.Cancel:
                                {
                                    foreach (var v in toUpdate)
                                    {
                                        // Cancel reverts all collected cards and returns before
                                        // anything is marked Pending.
                                        v.RevertChanges();
                                    }

                                    return;
                                }
                            //Apply only the current one
                            case MultipleSortChoice.ApplyCurrent:
                                {
                                    foreach (var v in toUpdate.Except(new[] { view }))
                                    {
                                        v.RevertChanges();
                                    }
                                    toUpdate = new List<ProfileFieldControl>() { view };

                                    break;
                                }
                        }
                    }

                    // All non-calculated cards go Pending before Apply, since an applied filter
                    // can change the counts of every column.
                    MarkFieldViewsPending();

                    try
                    {
                        // A true result means the filtered rows changed, so the owner is told. A
                        // false result means the cards are set Ready at once.
                        if (rowViewBackingView.Apply(toUpdate.Select(i => i.CurrentView).ToArray(), GetUpdateCountsCancellationToken()))
                        {
                            OnFilteredDatasetUpdated(rowViewBackingView.FilteredDataset);
                        }
                        else
                        {
                            MarkFieldViewsReady();
                        }

                        OnProfileColumnsChanged(EventArgs.Empty);
                    }
                    catch (OperationCanceledException) { }
                }
            }
        }

        private void ProfileFieldControl_SortingChanged(object sender, EventArgs e)
        {
            OnProfileColumnSortChanged(e);
        }

        private void ProfileFieldControl_WidthChanged(object sender, EventArgs e)
        {
            OnProfileColumnWidthChanged(e);
        }
        #endregion Profile FieldView Actions
        #region Token

        public Func<CancellationTokenSource> GetUpdateCountsTokenSourceSet()
        {
            return updateCountsTokenSourceSet;
        }

        public void SetUpdateCountsTokenSourceSet(Func<CancellationTokenSource> value)
        {
            updateCountsTokenSourceSet = value;
        }

        public Action GetUpdateCountsProgressClearToken()
        {
            return updateCountsProgressClearToken;
        }

        public void SetUpdateCountsProgressClearToken(Action value)
        {
            updateCountsProgressClearToken = value;
        }

        /// <summary>
        /// Asks the factory for a source on each call and uses its token; without a factory the
        /// operation cannot be cancelled.
        /// </summary>
        private CancellationToken GetUpdateCountsCancellationToken()
        {
            if (GetUpdateCountsTokenSourceSet() != null)
            {
                return GetUpdateCountsTokenSourceSet().Invoke().Token;
            }
            else
            {
                return CancellationToken.None;
            }
        }

        /// <summary>
        /// Called at the start of each change that triggers a new count update.
        /// </summary>
        public void UpdateCountsIfAffectsFilterCanceling()
        {
            GetUpdateCountsProgressClearToken()?.Invoke();
        }
        #endregion Token

        #region Events

        /// <summary>
        /// Raised when a card is added through the AddOrSelect and cell-toggle paths, not when
        /// SetColumnNames or ApplyFilterCollection add cards.
        /// </summary>
        public event EventHandler DatasetUpdated;

        public event EventHandler ProfileColumnWasRemoved;

        public event EventHandler AllProfileColumnsRemoved;

        public event EventHandler SelectedColumnNameChanged;

        /// <summary>
        /// Carries the backing view's filtered dataset. It is null when the metadata path runs
        /// without a backing view.
        /// </summary>
        public event ObjectEventHandler<IDataset> FilteredDatasetUpdated;

        /// <summary>
        /// These Add/Remove pairs manage the private delegates, which the matching protected On
        /// methods invoke.
        /// </summary>
        public void AddProfileColumnSortChanged(EventHandler handler)
        {
            profileColumnSortChanged += handler;
        }

        public void RemoveProfileColumnSortChanged(EventHandler handler)
        {
            profileColumnSortChanged -= handler;
        }

        public void AddProfileColumnWidthChanged(EventHandler handler)
        {
            profileColumnWidthChanged += handler;
        }

        public void RemoveProfileColumnWidthChanged(EventHandler handler)
        {
            profileColumnWidthChanged -= handler;
        }

        public void AddProfileColumnsChanged(EventHandler handler)
        {
            profileColumnsChanged += handler;
        }

        public void RemoveProfileColumnsChanged(EventHandler handler)
        {
            profileColumnsChanged -= handler;
        }

        /// <summary>
        /// Each invoker uses a null-conditional call, so raising an event with no subscribers does
        /// nothing.
        /// </summary>
        protected void OnDatasetUpdated(EventArgs e)
        {
            DatasetUpdated?.Invoke(this, e);
        }

        protected void OnProfileColumnWasRemoved(EventArgs e)
        {
            ProfileColumnWasRemoved?.Invoke(this, e);
        }

        protected void OnAllProfileColumnsRemoved(EventArgs e)
        {
            AllProfileColumnsRemoved?.Invoke(this, e);
        }

        protected void OnSelectedColumnNameChanged(EventArgs e)
        {
            SelectedColumnNameChanged?.Invoke(this, e);
        }

        protected void OnProfileColumnSortChanged(EventArgs e)
        {
            profileColumnSortChanged?.Invoke(this, e);
        }

        protected void OnProfileColumnWidthChanged(EventArgs e)
        {
            profileColumnWidthChanged?.Invoke(this, e);
        }

        protected void OnProfileColumnsChanged(EventArgs e)
        {
            profileColumnsChanged?.Invoke(this, e);
        }

        protected void OnFilteredDatasetUpdated(IDataset dataset)
        {
            FilteredDatasetUpdated?.Invoke(this, new ObjectEventArgs<IDataset>(dataset));
        }

        #endregion Events
        #endregion Methods
    }
}
