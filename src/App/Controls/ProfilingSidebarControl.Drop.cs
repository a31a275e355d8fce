using System;
using System.Collections.Generic;
using System.Windows;
using Morph.CSContracts;
using Morph.FSContracts.Profiling.Views;
using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;

namespace App.Controls
{
    /// <summary>
    /// The cards' states as the sidebar reads them, and dragging: a card moves to another place in
    /// the row or, dropped on the drop target, goes; columns dragged from the grid get cards where
    /// they are dropped.
    /// </summary>
    internal sealed partial class ProfilingSidebarControl
    {
        private static bool IsFilterActive(ProfileFieldControl card)
        {
            return card.CurrentView != null && card.CurrentView.HasAppliedSelection;
        }

        private static bool IsSelectionApplicable(ProfileFieldControl card)
        {
            return card.ViewState == ViewState.Ready && card.CurrentView != null;
        }

        private static bool HasPendingSelectionChange(ProfileFieldControl card)
        {
            return card.CurrentView.HasChanges();
        }

        /// <summary>
        /// Shows the card's counts again once they are worked out.
        /// </summary>
        private void RowView_ProfileFieldViewCountsUpdatedHelper(ProfileFieldViewEventArgs e)
        {
            ProfileFieldControl card = FindMatchingColumnView(e.View);
            if (card != null && card.ViewState != ViewState.CalculatedField)
            {
                card.ViewState = ViewState.Ready;
                card.UpdateSortIndicators();
                card.RefreshGrid();
            }
        }

        /// <summary>
        /// Marks where a dragged card or dragged columns would go: before the card, or after it
        /// when the mouse is over its right half.
        /// </summary>
        private void DragOverFieldView(ProfileFieldControl card, DragEventArgs e)
        {
            RemoveInsertAdorner();
            bool isCard = e.Data.GetDataPresent(typeof(Filter));
            e.Effects = isCard ? DragDropEffects.Move : DragDetectColumns(this, e) ? DragDropEffects.Copy : DragDropEffects.None;
            if (card != null && e.Effects != DragDropEffects.None)
            {
                SetInsertAdornerPosition(card, IsAfter(card, e));
            }
            e.Handled = true;
        }

        private void DropOnFieldView(ProfileFieldControl card, DragEventArgs e)
        {
            RemoveInsertAdorner();
            int index = card == null ? stackPanel.Children.Count : stackPanel.Children.IndexOf(card) + (IsAfter(card, e) ? 1 : 0);
            Filter filter = WpfHelpers.TryGetData<Filter>(e.Data);
            if (filter != null)
            {
                ProfileFieldControl moved = FindColumnView(filter.ColumnName);
                if (moved != null && ChangeOrdering(moved, Math.Min(stackPanel.Children.IndexOf(moved) < index ? index - 1 : index, stackPanel.Children.Count - 1)))
                {
                    OnProfileColumnsChanged(EventArgs.Empty);
                }
            }
            else
            {
                foreach (DataGridColumn column in WpfHelpers.TryGetData<List<DataGridColumn>>(e.Data) ?? new List<DataGridColumn>())
                {
                    AddOrSelectColumnAndShowCounts(column.Name);
                    ChangeOrdering(FindColumnView(column.Name), Math.Min(index++, stackPanel.Children.Count - 1));
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Whether columns dragged from the grid are over the sidebar, to be dropped there.
        /// </summary>
        private bool DragDetectColumns(object sender, DragEventArgs e)
        {
            bool columns = e.Data.GetDataPresent(typeof(List<DataGridColumn>));
            e.Effects = columns ? DragDropEffects.Copy : DragDropEffects.None;
            return columns;
        }

        /// <summary>
        /// Whether a card is dragged over the drop target, which removes it.
        /// </summary>
        private bool DragDetectDropTarget(object sender, DragEventArgs e)
        {
            bool isCard = e.Data.GetDataPresent(typeof(Filter));
            e.Effects = isCard ? DragDropEffects.Move : DragDropEffects.None;
            return isCard;
        }

        private void dropTarget_Drop(object sender, DragEventArgs e)
        {
            SetDropTargetBorder(false);
            Filter filter = WpfHelpers.TryGetData<Filter>(e.Data);
            if (filter != null)
            {
                RemoveColumnView(filter.ColumnName);
                UpdateState();
                OnProfileColumnWasRemoved(EventArgs.Empty);
            }
            e.Handled = true;
        }

        private static bool IsAfter(ProfileFieldControl card, DragEventArgs e)
        {
            return e.GetPosition(card).X > card.ActualWidth / 2;
        }
    }
}
