/*
 * Shows a scrollable list of labelled check boxes built from strings or label/tag pairs, and adds
 * entries for checked values that are not among the offered ones. allItems holds every entry, and
 * visibleItems holds the filtered, optionally sorted view that the host's row callbacks index
 * into. Both lists share the same entry objects, so a box checked in the view is also seen by
 * GetCheckedValues and GetCheckedTags. Each SetItems overload rebuilds allItems and ends with
 * ApplyFilter, and checking boxes raises SelectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Morph.CSContracts.Util;

namespace App.Controls {
	internal sealed class CheckableItemList : ScrollableHost {
		private bool requireSelection;
		private int? selectedIndex;
		private Func<object, ImageSource> iconSelector;
		private Func<object, string> labelSelector;
		private string placeholderText = string.Empty;
		private List<ListItem> allItems = new List<ListItem>();
		private List<ListItem> visibleItems = new List<ListItem>();

		public event EventHandler SelectionChanged;

		/// <summary>
		/// Row callbacks are wired only outside the designer; each receives an index into
		/// visibleItems, not allItems.
		/// </summary>
		public CheckableItemList() {
			if (!WpfUtil.IsDesignMode()) {
				SetImageWidth(16d);
				SetImageHeight(16d);
				SetTextFormatter(new Func<int, string>(GetItemText));
				SetCheckedProvider(new Func<int, bool>(IsItemChecked));
				SetSelectionChanged(new Action<int, bool>(SetItemChecked));
				SetImageProvider(new Func<int, ImageSource>(GetItemImage));
				SetImageTooltipProvider(new Func<int, string>(GetItemLabel));
			}
		}

		public bool RequireSelection {
			get { return requireSelection; }
			set { requireSelection = value; }
		}

		public int? GetSelectedIndex() {
			return selectedIndex;
		}

		public void SetSelectedIndex(int? index) {
			selectedIndex = index;
		}

		public string GetPlaceholderText() {
			return placeholderText;
		}

		public void SetPlaceholderText(string text) {
			placeholderText = text;
		}

		public Func<object, ImageSource> GetIconSelector() {
			return iconSelector;
		}

		public void SetIconSelector(Func<object, ImageSource> selector) {
			iconSelector = selector;
		}

		public Func<object, string> GetLabelSelector() {
			return labelSelector;
		}

		public void SetLabelSelector(Func<object, string> selector) {
			labelSelector = selector;
		}

		public void SetItems(IEnumerable<string> values, IEnumerable<string> checkedValues, bool sort) {
			ResetItems();
			// Checked values absent from values are appended after the offered ones with the
			// fourth argument true, which GetIsDefault reports; they are always checked and carry
			// no tag. For example, values {a, b} with checked {b, c} give a, b (checked) and c
			// (checked, flagged).
			HashSet<string> checkedSet = new HashSet<string>(checkedValues);
			List<string> valueList = values.ToList();
			foreach (string value in valueList) {
				allItems.Add(new ListItem(value, GetItemPlaceholder(value), checkedSet.Contains(value), false, null));
			}
			HashSet<string> knownValues = new HashSet<string>(valueList);
			foreach (string value in checkedValues) {
				if (!knownValues.Contains(value)) {
					allItems.Add(new ListItem(value, GetItemPlaceholder(value), true, true, null));
				}
			}
			// The image column is shown only when at least one missing entry exists; an
			// empty list or a fully matched selection leaves it off.
			SetShowImages(allItems.Any(item => item.GetIsDefault()));
			ApplyFilter(string.Empty, sort);
		}

		/// <summary>
		/// Works like the string overload, but each pair supplies a label and a tag; matching
		/// against checkedValues uses the label alone, and flagged extras get a null tag.
		/// </summary>
		public void SetItems(IEnumerable<Tuple<string, object>> items, IEnumerable<string> checkedValues, bool sort) {
			ResetItems();
			HashSet<string> checkedSet = new HashSet<string>(checkedValues);
			List<Tuple<string, object>> itemList = items.ToList();
			foreach (Tuple<string, object> item in itemList) {
				allItems.Add(new ListItem(item.Item1, GetItemPlaceholder(item.Item1), checkedSet.Contains(item.Item1), false, item.Item2));
			}
			HashSet<string> knownValues = new HashSet<string>(itemList.Select(item => item.Item1));
			foreach (string value in checkedValues) {
				if (!knownValues.Contains(value)) {
					allItems.Add(new ListItem(value, GetItemPlaceholder(value), true, true, null));
				}
			}
			SetShowImages(allItems.Any(item => item.GetIsDefault()));
			ApplyFilter(string.Empty, sort);
		}

		/// <summary>
		/// Matching here uses Tuple equality, which compares both label and tag, so a pair with a
		/// known label but a different tag becomes a flagged extra that keeps its own tag.
		/// </summary>
		public void SetItems(IEnumerable<Tuple<string, object>> items, IEnumerable<Tuple<string, object>> checkedItems, bool sort) {
			ResetItems();
			HashSet<Tuple<string, object>> checkedSet = new HashSet<Tuple<string, object>>(checkedItems);
			List<Tuple<string, object>> itemList = items.ToList();
			foreach (Tuple<string, object> item in itemList) {
				allItems.Add(new ListItem(item.Item1, GetItemPlaceholder(item.Item1), checkedSet.Contains(item), false, item.Item2));
			}
			HashSet<Tuple<string, object>> knownItems = new HashSet<Tuple<string, object>>(itemList);
			foreach (Tuple<string, object> item in checkedItems) {
				if (!knownItems.Contains(item)) {
					allItems.Add(new ListItem(item.Item1, GetItemPlaceholder(item.Item1), true, true, item.Item2));
				}
			}
			SetShowImages(allItems.Any(item => item.GetIsDefault()));
			ApplyFilter(string.Empty, sort);
		}

		private string GetItemText(int index) {
			if (visibleItems == null) {
				return string.Empty;
			}
			ListItem item = visibleItems[index];
			// Mnemonic markers and line breaks are stripped before display, and flagged extras are
			// formatted as missing.
			return ContractsUtil.FormatAsMissing(StringUtil.RemoveNewLines(WpfUtil.RemoveMnemonic(item.ToString())), item.GetIsDefault());
		}

		private bool IsItemChecked(int index) {
			if (visibleItems == null) {
				return false;
			}
			return visibleItems[index].GetIsSelected();
		}

		/// <summary>
		/// Called by the host when a row's box is toggled; the event fires on every call, even when
		/// the state did not change.
		/// </summary>
		private void SetItemChecked(int index, bool isChecked) {
			if (visibleItems == null) {
				return;
			}
			visibleItems[index].SetIsSelected(isChecked);
			OnSelectionChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Flagged extras get the fixed resource image, so the icon selector is consulted only for
		/// offered items, with the entry's tag as input.
		/// </summary>
		private ImageSource GetItemImage(int index) {
			if (visibleItems == null) {
				return null;
			}
			if (visibleItems[index].GetIsDefault()) {
				return ImageLoader.Load(ResourceStrings.GetString(1641161708));
			}
			if (GetIconSelector() != null) {
				return GetIconSelector().Invoke(visibleItems[index].GetTag());
			}
			return null;
		}

		/// <summary>
		/// Follows the same order as GetItemImage: the fixed resource text for flagged extras, else
		/// the label selector applied to the tag, else null.
		/// </summary>
		private string GetItemLabel(int index) {
			if (visibleItems == null) {
				return null;
			}
			if (visibleItems[index].GetIsDefault()) {
				return ResourceStrings.GetString(1641161714);
			}
			if (GetLabelSelector() != null) {
				return GetLabelSelector().Invoke(visibleItems[index].GetTag());
			}
			return null;
		}

		/// <summary>
		/// Returns the placeholder only for an exactly empty label when a placeholder is set. With
		/// placeholder text set, "" maps to it and "a" maps to the empty string.
		/// </summary>
		public string GetItemPlaceholder(string text) {
			if (text != string.Empty || string.IsNullOrEmpty(GetPlaceholderText())) {
				return string.Empty;
			}
			return GetPlaceholderText();
		}

		public bool HasItems() {
			return !CollectionUtil.IsListNullOrEmpty(allItems);
		}

		public List<string> GetCheckedValues() {
			if (allItems != null) {
				// Reads allItems, so checked entries hidden by the current filter are still
				// returned, in insertion order rather than sorted order.
				return allItems.Where(item => item.GetIsSelected()).Select(item => item.GetLabel()).ToList();
			}
			return new List<string>();
		}

		public List<object> GetCheckedTags() {
			if (allItems != null) {
				return allItems.Where(item => item.GetIsSelected()).Select(item => item.GetTag()).ToList();
			}
			return new List<object>();
		}

		/// <summary>
		/// Fails only when RequireSelection is set and nothing is checked. The callback runs first,
		/// then the first row gets focus, and the error shows fieldName between two resource
		/// strings.
		/// </summary>
		public bool EnsureSelection(string fieldName, Action onMissingSelection) {
			if (RequireSelection && CollectionUtil.IsListNullOrEmpty(GetCheckedValues())) {
				if (onMissingSelection != null) {
					onMissingSelection.Invoke();
				}
				FocusFirstRow();
				MessageDialogs.ShowError(ResourceStrings.GetString(1641164207) + fieldName + ResourceStrings.GetString(1641164219), this);
				return false;
			}
			return true;
		}

		public void CheckAll() {
			if (visibleItems == null) {
				return;
			}
			// The change is measured before the update, so the event fires only if some visible
			// box was unchecked; entries hidden by the filter keep their state.
			bool changed = visibleItems.Any(item => !item.GetIsSelected());
			visibleItems.ForEach(item => item.SetIsSelected(true));
			RebuildRows(false);
			if (changed) {
				OnSelectionChanged(EventArgs.Empty);
			}
		}

		public void UncheckAll() {
			if (visibleItems == null) {
				return;
			}
			bool changed = visibleItems.Any(item => item.GetIsSelected());
			visibleItems.ForEach(item => item.SetIsSelected(false));
			RebuildRows(false);
			if (changed) {
				OnSelectionChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Whether every item shown is checked.
		/// </summary>
		public bool IsAllChecked() {
			// An empty visible list counts as all checked, since All holds on no items.
			return visibleItems != null && visibleItems.All(item => item.GetIsSelected());
		}

		public void SetAllChecked(bool value) {
			if (value) {
				CheckAll();
			} else {
				UncheckAll();
			}
		}

		/// <summary>
		/// The index refers to allItems, not to the filtered or sorted rows, and must lie in
		/// 0..Count-1 inclusive; other values are ignored. This method only checks an entry and
		/// never unchecks one.
		/// </summary>
		public void SelectItem(int index) {
			if (allItems == null) {
				return;
			}
			if (!NumberUtil.IsBetween(index, 0, allItems.Count - 1, true, true)) {
				return;
			}
			bool changed = !allItems[index].GetIsSelected();
			allItems[index].SetIsSelected(true);
			RebuildRows(false);
			if (changed) {
				OnSelectionChanged(EventArgs.Empty);
			}
		}

		public void ResetItems() {
			// Replaces the list rather than clearing it; ApplyFilter then points visibleItems at
			// the new empty list and sets the row count to zero.
			allItems = new List<ListItem>();
			SetShowImages(false);
			ApplyFilter(string.Empty, false);
		}

		public void ApplyFilter(string filterText, bool sort) {
			if (!string.IsNullOrEmpty(filterText)) {
				// Matching is a case-insensitive substring test on the label. With no filter and
				// no sort, visibleItems is the same list object as allItems.
				visibleItems = allItems.Where(item => StringUtil.StringContainsCaseInsensitive(item.GetLabel(), filterText)).ToList();
			} else {
				visibleItems = allItems;
			}
			if (sort) {
				// Sorting copies into a new list, so allItems keeps its insertion order.
				visibleItems = visibleItems.OrderBy(item => item.GetLabel()).ToList();
			}
			base.SetTotalRowCount(visibleItems.Count);
			RebuildRows(true);
		}

		protected void OnSelectionChanged(EventArgs e) {
			SelectionChanged?.Invoke(this, e);
		}
	}
}
