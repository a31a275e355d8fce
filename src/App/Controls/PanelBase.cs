/*
 * A WPF panel that lets the user pick values from a list and shows them in one of two modes: a
 * local checkable list model, or a remote source that holds only the chosen items. Nearly every
 * public call checks isRemote and forwards to remoteSource or listModel, so the mode must be set
 * before items are loaded or read back. Search text and the two sort buttons re-filter whichever
 * source is active, and the shared sortChecked flag carries the chosen order into later searches.
 * Title, second title and search visibility together decide whether a framed header is drawn, and
 * list changes surface through the ValueChanged event.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Morph.CSContracts.Util;

namespace App.Controls
{
	internal partial class PanelBase : UserControl
	{
		/// <summary>
		/// Set true by every LoadItems overload and false by ResetSelection; this class never reads
		/// it itself.
		/// </summary>
		private bool hasResults;
		/// <summary>
		/// Stored separately from the search box text; ApplyFilter passes this value, not what the
		/// user has typed.
		/// </summary>
		private string filterText = string.Empty;
		/// <summary>
		/// Chooses between remoteSource and listModel for most calls; change it through SetIsRemote
		/// so the visible control matches.
		/// </summary>
		private bool isRemote;
		/// <summary>
		/// Shared by the sort buttons and the search handler, so typing keeps the order last
		/// chosen.
		/// </summary>
		private bool sortChecked;

		public PanelBase()
		{
			InitializeComponent();
		}

		public bool GetHasResults()
		{
			return this.hasResults;
		}

		public void SetHasResults(bool value)
		{
			this.hasResults = value;
		}

		public string GetFilterText()
		{
			return this.filterText;
		}

		public void SetFilterText(string value)
		{
			this.filterText = value;
		}

		/// <summary>
		/// Clears the search box first so the new items are not shown through an old filter. In
		/// remote mode only selectedItems reach the remote source and items is not passed on.
		/// </summary>
		public void LoadItems(IEnumerable<string> items, IEnumerable<string> selectedItems, bool sort)
		{
			this.searchBox.Clear();
			if (this.isRemote)
			{
				this.remoteSource.SetItems(selectedItems, sort);
			}
			else
			{
				this.listModel.SetItems(items, selectedItems, sort);
			}
			this.SetHasResults(true);
		}

		public void LoadItems(IEnumerable<Tuple<string, object>> items, IEnumerable<Tuple<string, object>> selectedItems, bool sort)
		{
			this.searchBox.Clear();
			if (this.isRemote)
			{
				this.remoteSource.SetItems(selectedItems, sort);
			}
			else
			{
				this.listModel.SetItems(items, selectedItems, sort);
			}
			this.SetHasResults(true);
		}

		public void LoadItems(IEnumerable<Tuple<string, object>> items, IEnumerable<string> selectedItems, bool sort)
		{
			this.searchBox.Clear();
			if (this.isRemote)
			{
				this.remoteSource.SetItems(selectedItems, sort);
			}
			else
			{
				this.listModel.SetItems(items, selectedItems, sort);
			}
			this.SetHasResults(true);
		}

		/// <summary>
		/// Wraps each number as a (text, number) pair and orders the pairs by the boxed number, so
		/// 10 comes after 9 rather than before it as text would. Example: items {10, 9, 1} become
		/// ("1",1), ("9",9), ("10",10); false is passed for sort so this numeric order is what is
		/// handed on. Selected numbers are wrapped but not reordered.
		/// </summary>
		public void LoadIndexedItems(IEnumerable<int> items, IEnumerable<int> selectedItems)
		{
			List<Tuple<string, object>> source = new List<Tuple<string, object>>(from number in items
			select new Tuple<string, object>(number.ToString(), number));
			List<Tuple<string, object>> selectedSource = new List<Tuple<string, object>>(from number in selectedItems
			select new Tuple<string, object>(number.ToString(), number));
			source = new List<Tuple<string, object>>(from item in source
			orderby item.Item2
			select item);
			this.LoadItems(source, selectedSource, false);
		}

		/// <summary>
		/// Tries targets in turn: the remote list in remote mode, else the first row if the local
		/// list has items, else the first picker.
		/// </summary>
		public void FocusContent()
		{
			if (this.isRemote)
			{
				this.remoteSource.FocusList();
				return;
			}
			if (this.listModel.HasItems())
			{
				this.listModel.FocusFirstRow();
				return;
			}
			this.firstPicker.FocusLink();
		}

		public bool GetIsRemote()
		{
			return this.isRemote;
		}

		/// <summary>
		/// Passes opposite flags for the two controls, so the mode border shows in local mode and
		/// the remote source in remote mode.
		/// </summary>
		public void SetIsRemote(bool value)
		{
			this.isRemote = value;
			WpfUtil.SetVisibility(!this.isRemote, new UIElement[]
			{
				this.modeBorder
			});
			WpfUtil.SetVisibility(this.isRemote, new UIElement[]
			{
				this.remoteSource
			});
		}

		public bool IsTitleVisible()
		{
			return this.titleLabel.Visibility == Visibility.Visible;
		}

		/// <summary>
		/// UpdateFrame runs after the visibility change because it reads the new Visibility to
		/// decide on the header frame.
		/// </summary>
		public void SetTitleVisible(bool value)
		{
			WpfUtil.SetVisibility(value, new UIElement[]
			{
				this.titleLabel,
				this.firstPicker,
				this.secondPicker
			});
			this.UpdateFrame();
		}

		public bool IsSecondTitleVisible()
		{
			return this.secondLabel.Visibility == Visibility.Visible;
		}

		public void SetSecondTitleVisible(bool value)
		{
			WpfUtil.SetVisibility(value, new UIElement[]
			{
				this.secondLabel,
				this.thirdPicker,
				this.fourthPicker
			});
			this.UpdateFrame();
		}

		public bool IsSearchVisible()
		{
			return this.searchBox.Visibility == Visibility.Visible;
		}

		public void SetSearchVisible(bool value)
		{
			WpfUtil.SetVisibility(value, new UIElement[]
			{
				this.searchBox
			});
			this.UpdateFrame();
		}

		public List<string> GetSelectedValues()
		{
			if (this.isRemote)
			{
				return this.remoteSource.GetItemNames();
			}
			return this.listModel.GetCheckedValues();
		}

		public List<object> GetSelectedItems()
		{
			if (this.isRemote)
			{
				return this.remoteSource.GetItemTags();
			}
			return this.listModel.GetCheckedTags();
		}

		/// <summary>
		/// In local mode each checked tag is unboxed to int, which holds for items loaded through
		/// LoadIndexedItems; a tag of another type throws InvalidCastException.
		/// </summary>
		public List<int> GetSelectedIndices()
		{
			if (this.isRemote)
			{
				return this.remoteSource.GetItemIndexes();
			}
			return (from tag in this.listModel.GetCheckedTags()
			select (int)tag).ToList<int>();
		}

		/// <summary>
		/// This and SetAllChecked and CheckItem go to the local list model whatever the mode.
		/// </summary>
		public bool IsAllChecked()
		{
			return this.listModel.IsAllChecked();
		}

		public void SetAllChecked(bool value)
		{
			this.listModel.SetAllChecked(value);
		}

		public Func<object, ImageSource> GetImageSelector()
		{
			return this.listModel.GetIconSelector();
		}

		public void SetImageSelector(Func<object, ImageSource> selector)
		{
			this.listModel.SetIconSelector(selector);
		}

		public Func<object, string> GetLabelSelector()
		{
			return this.listModel.GetLabelSelector();
		}

		public void SetLabelSelector(Func<object, string> selector)
		{
			this.listModel.SetLabelSelector(selector);
		}

		/// <summary>
		/// Returns the bool from the active source and hands it onEmpty, using the stored filter
		/// text.
		/// </summary>
		public bool ApplyFilter(Action onEmpty)
		{
			if (this.isRemote)
			{
				return this.remoteSource.ValidateHasItems(this.GetFilterText(), onEmpty);
			}
			return this.listModel.EnsureSelection(this.GetFilterText(), onEmpty);
		}

		/// <summary>
		/// Counterpart of LoadItems: empties the active source and sets the results flag back to
		/// false.
		/// </summary>
		public void ResetSelection()
		{
			if (this.isRemote)
			{
				this.remoteSource.ClearItemsSource();
			}
			else
			{
				this.listModel.ResetItems();
			}
			this.SetHasResults(false);
		}

		private void OnListSelectionChanged(object sender, EventArgs e)
		{
			this.OnChanged(e);
		}

		private void OnItemsRemoved(object sender, EventArgs e)
		{
			this.OnChanged(e);
		}

		private void OnSelectAllClicked(object sender, RoutedEventArgs e)
		{
			this.SelectAll();
		}

		private void OnClearAllClicked(object sender, RoutedEventArgs e)
		{
			this.ClearAll();
		}

		/// <summary>
		/// Records the choice before sorting so later search text changes keep sorting checked
		/// items in this way.
		/// </summary>
		private void OnSortCheckedClicked(object sender, RoutedEventArgs e)
		{
			this.sortChecked = true;
			if (this.isRemote)
			{
				this.remoteSource.SortItems(this.sortChecked);
				return;
			}
			this.listModel.ApplyFilter(this.searchBox.Text, this.sortChecked);
		}

		private void OnSortDefaultClicked(object sender, RoutedEventArgs e)
		{
			this.sortChecked = false;
			if (this.isRemote)
			{
				this.remoteSource.SortItems(this.sortChecked);
				return;
			}
			this.listModel.ApplyFilter(this.searchBox.Text, this.sortChecked);
		}

		private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
		{
			if (this.isRemote)
			{
				this.remoteSource.ApplyFilter(this.searchBox.Text, this.sortChecked);
				return;
			}
			this.listModel.ApplyFilter(this.searchBox.Text, this.sortChecked);
		}

		/// <summary>
		/// The header counts as shown if any of the title, second title or search box is visible.
		/// With no header the outer border loses its thickness and padding and goes transparent,
		/// and the mode border and remote highlight switch to the second resource brush.
		/// </summary>
		private void UpdateFrame()
		{
			bool showHeader = this.IsTitleVisible() || this.IsSecondTitleVisible() || this.IsSearchVisible();
			WpfUtil.SetVisibility(showHeader, new UIElement[]
			{
				this.rootGrid
			});
			Brush brush = (Brush)this.FindResource(ResourceStrings.GetString(1641161664));
			Brush brush2 = (Brush)this.FindResource(ResourceStrings.GetString(1641164375));
			this.modeBorder.BorderBrush = ((!showHeader) ? brush2 : brush);
			this.remoteSource.HighlightBrush = ((!showHeader) ? brush2 : brush);
			this.outerBorder.BorderThickness = ((!showHeader) ? new Thickness(0.0) : new Thickness(1.0));
			this.outerBorder.Padding = ((!showHeader) ? new Thickness(0.0) : new Thickness(3.0));
			this.outerBorder.Background = ((!showHeader) ? Brushes.Transparent : ((Brush)this.FindResource(ResourceStrings.GetString(1641161689))));
		}

		public void SelectAll()
		{
			if (this.isRemote)
			{
				this.remoteSource.SelectAll();
				return;
			}
			this.listModel.CheckAll();
		}

		public void ClearAll()
		{
			if (this.isRemote)
			{
				this.remoteSource.ClearSelection();
				return;
			}
			this.listModel.UncheckAll();
		}

		public void CheckItem(int index)
		{
			this.listModel.SelectItem(index);
		}

		public string GetRemoteText()
		{
			return this.remoteSource.GetActionText();
		}

		public void SetRemoteText(string value)
		{
			this.remoteSource.SetActionText(value);
		}

		public string GetPlaceholderText()
		{
			return this.listModel.GetPlaceholderText();
		}

		/// <summary>
		/// Sent to both sources so the placeholder is right after a later mode switch.
		/// </summary>
		public void SetPlaceholderText(string value)
		{
			this.listModel.SetPlaceholderText(value);
			this.remoteSource.SetDefaultLabel(value);
		}

		public event EventHandler ValueChanged;

		/// <summary>
		/// Copies the handler to a local before the null check, so a subscriber removed between the
		/// check and the call cannot cause a null call.
		/// </summary>
		protected virtual void OnChanged(EventArgs e)
		{
			EventHandler eventHandler = this.ValueChanged;
			if (eventHandler == null)
			{
				return;
			}
			eventHandler(this, e);
		}
	}
}
