/*
 * Keeps a backing list of items and shows a filtered, sorted view of it in a list box. Each item
 * is a tuple of value, display text and optional tag, and the user can remove items from the view.
 * SetItems fills the backing list and shows all items, and ApplyFilter rebuilds the list box from
 * the backing list. Removal deletes the selected items from both and raises ItemsRemoved. The
 * getters read the backing list, so they report every item not yet removed, including items a
 * filter hides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using System.Windows;

namespace App.Controls
{
    internal sealed partial class TagSelector : UserControl
    {
        /// <summary>
        /// Item1 is the value, used for filtering, sorting and GetItemNames. Item2 is the text from
        /// GetDisplayText. Item3 is the tag, which is null when items come from plain strings.
        /// </summary>
        private List<Tuple<string, string, object>> itemDataList = new List<Tuple<string, string, object>>();
        private string defaultLabel = string.Empty;

        public TagSelector()
        {
            InitializeComponent();
        }

        public void SetItems( IEnumerable<string> itemStrings, bool sort )
        {
            itemDataList.Clear();

            foreach( var itemValue in itemStrings )
            {
                // Display text is fixed here, so SetDefaultLabel must be called before SetItems
                // for an empty value to show the label.
                itemDataList.Add( new Tuple<string, string, object>( itemValue, GetDisplayText( itemValue ), null ) );
            }

            ApplyFilter( string.Empty, sort );
            UpdateActionButtonState();
        }

        public void SetItems( IEnumerable<Tuple<string, object>> itemValuePairs, bool sort )
        {
            itemDataList.Clear();

            foreach( var valuePair in itemValuePairs )
            {
                itemDataList.Add( new Tuple<string, string, object>( valuePair.Item1, GetDisplayText( valuePair.Item1 ), valuePair.Item2 ) );
            }

            ApplyFilter( string.Empty, sort );
            UpdateActionButtonState();
        }

        private void OnListSelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            UpdateActionButtonState();
        }

        private void OnRemoveClicked( object sender, RoutedEventArgs e )
        {
            var index = listBox.SelectedIndex;

            // The selection is copied to a list first, because removing items from the list box
            // changes its live SelectedItems.
            var toRemove = listBox.SelectedItems.Cast<Tuple<string, string, object>>().ToList();

            for( int i = toRemove.Count - 1; i >= 0; --i )
            {
                // List.Remove drops the first entry equal to this tuple. Tuples compare by their
                // three values, so of two identical entries only one is removed here.
                itemDataList.Remove( toRemove[i] );

                listBox.Items.Remove( toRemove[i] );
            }

            // Reselects the old index, clamped to the new last item. With five items and index 4
            // removed, four remain and index 3 is selected. If none remain, -1 leaves nothing
            // selected.
            listBox.SelectedIndex = index <= listBox.Items.Count - 1 ? index : listBox.Items.Count - 1;

            OnItemsRemoved( EventArgs.Empty );
        }

        private void UpdateActionButtonState()
        {
            actionButton.IsEnabled = listBox.SelectedItems.Count > 0;
        }

        public List<string> GetItemNames()
        {
            return itemDataList != null ? itemDataList.Select( pair => pair.Item1 ).ToList() : new List<string>();
        }

        public List<object> GetItemTags()
        {
            return itemDataList != null ? itemDataList.Select( pair => pair.Item3 ).ToList() : new List<object>();
        }

        public List<int> GetItemIndexes()
        {
            // This returns each item's number tag, as LoadIndexedItems stores it; a null tag gives 0.
            return itemDataList != null ? itemDataList.Select( itemDataPair => Convert.ToInt32( itemDataPair.Item3 ) ).ToList() : new List<int>();
        }

        public bool ValidateHasItems( string itemType, Action onEmpty )
        {
            // Checks the backing list, so items hidden by a filter still count as present.
            if( CollectionUtil.IsListNullOrEmpty( GetItemNames() ) )
            {
                if( onEmpty != null )
                {
                    onEmpty();
                }

                FocusList();

                MessageDialogs.ShowError( $"There are no {itemType} defined.", this );

                return false;
            }

            return true;
        }

        public void ClearItemsSource()
        {
            listBox.ItemsSource = null;
        }

        public void FocusList()
        {
            listBox.Focus();
        }

        public Brush HighlightBrush
        {
            get
            {
                return listBox.GetBorderBrush();
            }
            set
            {
                listBox.SetBorderBrush( value );
            }
        }

        public string GetActionText()
        {
            return actionButton.Text;
        }

        public void SetActionText( string actionText )
        {
            actionButton.Text = actionText;
        }

        public string GetDefaultLabel()
        {
            return defaultLabel;
        }

        public void SetDefaultLabel( string label )
        {
            defaultLabel = label;
        }

        private string GetDisplayText( string itemValue )
        {
            if( itemValue == string.Empty && !string.IsNullOrEmpty( GetDefaultLabel() ) )
            {
                return GetDefaultLabel();
            }
            else
            {
                return itemValue;
            }
        }

        public void SelectAll()
        {
            listBox.SelectAll();
        }

        public void ClearSelection()
        {
            listBox.UnselectAll();
        }

        public void SortItems( bool ascending )
        {
            if( ascending )
            {
                WpfUtil.SortItemsControl( listBox, "Item1", System.ComponentModel.ListSortDirection.Ascending );
            }
            else
            {
                WpfUtil.SortItemsControl( listBox, "Item1.Value", null );
            }
        }

        public void ApplyFilter( string pattern, bool sort )
        {
            var filteredDataItems = new List<Tuple<string, string, object>>();

            if( !string.IsNullOrEmpty( pattern ) )
            {
                // Matches case-insensitively on the value, not the display text. For example,
                // pattern "Ab" keeps "tab", and an empty value shown under the default label never
                // matches a non-empty pattern.
                filteredDataItems = itemDataList.Where( itemData => itemData.Item1.ToLower().Contains( pattern.ToLower() ) ).ToList();
            }
            else
            {
                filteredDataItems = itemDataList;
            }

            // Items are added directly to Items, so the list box must have no ItemsSource;
            // ClearItemsSource sets it to null.
            listBox.Items.Clear();

            foreach( var itemData in filteredDataItems )
            {
                listBox.Items.Add( itemData );
            }

            SortItems( sort );
        }

        #region Events

        public event EventHandler ItemsRemoved;
        protected void OnItemsRemoved( EventArgs e )
        {
            ItemsRemoved?.Invoke( this, e );
        }
        #endregion
    }
}
