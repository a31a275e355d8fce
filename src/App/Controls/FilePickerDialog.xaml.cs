/*
 * Lists the files of a chosen directory and lets the user toggle which file names belong to an
 * InputFileSettings selection, and also lists selected names with no file on disk. Selection state
 * lives only in the settings' name list, compared without regard to case; the list view asks
 * IsFileSelected for each row and reports clicks to ToggleFileSelection. Changing the settings or
 * the directory runs ReloadFiles, which rebuilds filesByName and missingFiles, and then
 * ApplyFilter, which fills filteredFiles from one of them. The select-all buttons act on
 * filteredFiles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CSViewer.FileDefinition;
using Morph.CSContracts.Util;

namespace App.Controls {
	internal sealed partial class FilePickerDialog : UserControl {
		private InputFileSettings settings;
		private string directoryPath = string.Empty;
		private List<FileListItem> filteredFiles = new List<FileListItem>();
		/// <summary>
		/// Keyed by the lower-cased file name so lookups against selected names ignore case.
		/// </summary>
		private Dictionary<string, FileListItem> filesByName = new Dictionary<string, FileListItem>();
		private List<FileListItem> missingFiles = new List<FileListItem>();

		public FilePickerDialog() {
			InitializeComponent();
			InitializeGrid();
		}

		private void InitializeGrid() {
			FileListView.SetItemType(typeof(FileListItem));
			FileListView.SetTypeAheadProperty(ResourceStrings.GetString(1641168427));
			FileListView.SetSelectionFilter(new Func<object, bool>(IsFileSelected));
			FileListView.SetSelectionCallback(new Action<object>(ToggleFileSelection));
			SetupColumns();
		}

		/// <summary>
		/// The missing-only view shows just two columns and no context menu, because missing
		/// entries are built from a name alone.
		/// </summary>
		private void SetupColumns() {
			FileListView.GetColumns().Clear();
			FileListView.AddColumn(ResourceStrings.GetString(1641168231), ResourceStrings.GetString(1641168427), 250, TextAlignment.Left, ResourceStrings.GetString(1641167524));
			FileListView.AddColumn(ResourceStrings.GetString(1641167945), ResourceStrings.GetString(1641167954), 50, TextAlignment.Left, string.Empty);
			if (!ShowMissingOnly.IsChecked.Value) {
				FileListView.AddColumn(ResourceStrings.GetString(1641167778), ResourceStrings.GetString(1641167799), 100, TextAlignment.Right, ResourceStrings.GetString(1641167778));
				FileListView.AddColumn(ResourceStrings.GetString(1641167749), ResourceStrings.GetString(1641167761), 150, TextAlignment.Left, ResourceStrings.GetString(1641167843));
			}
			FileListView.ContextMenu = ShowMissingOnly.IsChecked.Value ? null : GetContextMenu();
		}

		private bool IsFileSelected(object item) {
			FileListItem file = (FileListItem)item;
			return settings.GetFileNames().Contains(file.FileNameWithExtension, StringComparer.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Contains and the removal both ignore case, so a name stored with different casing is removed.
		/// </summary>
		private void ToggleFileSelection(object item) {
			FileListItem file = (FileListItem)item;
			if (settings.GetFileNames().Contains(file.FileNameWithExtension, StringComparer.InvariantCultureIgnoreCase)) {
				settings.GetFileNames().RemoveAll(name => string.Equals(name, file.FileNameWithExtension, StringComparison.InvariantCultureIgnoreCase));
			} else {
				settings.GetFileNames().Add(file.FileNameWithExtension);
			}
			UpdateStatusText();
		}

		/// <summary>
		/// Both collections are cleared first, so with no settings or a blank path the dialog lists
		/// nothing. A failure, such as an unreadable directory or two names differing only in case
		/// colliding on Add, is shown in the error banner instead of thrown, and whatever was
		/// loaded before it stays.
		/// </summary>
		public void ReloadFiles() {
			try {
				filesByName.Clear();
				missingFiles.Clear();
				if (GetFileSelection() != null && !string.IsNullOrWhiteSpace(GetDirectoryPath())) {
					foreach (string path in Directory.GetFiles(GetDirectoryPath())) {
						FileInfo info = new FileInfo(path);
						FileListItem file = new FileListItem(info.FullName, info.Length, info.LastWriteTime);
						filesByName.Add(file.FileNameWithExtension.ToLower(), file);
					}
					// A selected name with no matching file, ignoring case, becomes a missing
					// entry; the name list itself is not changed.
					foreach (string fileName in GetFileSelection().GetFileNames()) {
						if (!filesByName.ContainsKey(fileName.ToLower())) {
							missingFiles.Add(new FileListItem(fileName));
						}
					}
				}
				UpdateMissingFilesVisibility();
				WpfUtil.SetVisibility(false, new UIElement[] { ErrorBanner });
			} catch (Exception ex) {
				ErrorBanner.Text = ex.Message;
				WpfUtil.SetVisibility(true, new UIElement[] { ErrorBanner });
			}
		}

		public void ApplyFilter() {
			string filterText = SearchBox.Text;
			bool showMissingOnly = ShowMissingOnly.IsChecked.Value;
			// Columns are rebuilt on every call because the column set depends on the missing-only
			// check box.
			FileListView.ResetView(true, true);
			SetupColumns();
			filteredFiles.Clear();
			IEnumerable<FileListItem> source = showMissingOnly ? missingFiles : (IEnumerable<FileListItem>)filesByName.Values;
			foreach (FileListItem file in source) {
				// A blank search keeps every file; otherwise the test is a case-insensitive
				// substring match on the name with extension.
				if (string.IsNullOrWhiteSpace(filterText) || StringUtil.StringContainsCaseInsensitive(file.FileNameWithExtension, filterText)) {
					filteredFiles.Add(file);
				}
			}
			FileListView.SetItems(filteredFiles);
			UpdateStatusText();
		}

		private void UpdateMissingFilesVisibility() {
			WpfUtil.SetVisibility(CollectionHelper.HasItems(missingFiles), new UIElement[] { MissingFilesPanel });
		}

		private void SearchBox_TextChanged(object sender, TextChangedEventArgs e) {
			try {
				ApplyFilter();
			} catch (Exception ex) {
				AppStartup.ReportError(ex, null);
			}
		}

		/// <summary>
		/// Acts only on files that pass the current filter, and skips names already present in any
		/// casing so the list gets no duplicates.
		/// </summary>
		private void SelectAllButton_Click(object sender, RoutedEventArgs e) {
			try {
				foreach (FileListItem file in filteredFiles) {
					if (!settings.GetFileNames().Contains(file.FileNameWithExtension, StringComparer.InvariantCultureIgnoreCase)) {
						settings.GetFileNames().Add(file.FileNameWithExtension);
					}
				}
				FileListView.ResetPanel();
				UpdateStatusText();
			} catch (Exception ex) {
				AppStartup.ReportError(ex, null);
			}
		}

		/// <summary>
		/// Removes every casing of each filtered name, so names stored as "A.txt" and "a.TXT" are
		/// both removed.
		/// </summary>
		private void DeselectAllButton_Click(object sender, RoutedEventArgs e) {
			try {
				foreach (FileListItem file in filteredFiles) {
					if (settings.GetFileNames().Contains(file.FileNameWithExtension, StringComparer.InvariantCultureIgnoreCase)) {
						settings.GetFileNames().RemoveAll(name => string.Equals(name, file.FileNameWithExtension, StringComparison.InvariantCultureIgnoreCase));
					}
				}
				FileListView.ResetPanel();
				UpdateStatusText();
			} catch (Exception ex) {
				AppStartup.ReportError(ex, null);
			}
		}

		private void ShowMissingOnly_Click(object sender, RoutedEventArgs e) {
			try {
				ApplyFilter();
			} catch (Exception ex) {
				AppStartup.ReportError(ex, null);
			}
		}

		private void UpdateStatusText() {
			if (settings != null) {
				// The count covers every selected name, missing ones included; when any names are
				// missing, their count is appended in parentheses.
				string text = ContractsUtil.QuantityString(settings.GetFileNames().Count, ResourceStrings.GetString(1641167835)) + ResourceStrings.GetString(1641167544);
				if (!CollectionUtil.IsListNullOrEmpty(missingFiles)) {
					text = text + ResourceStrings.GetString(1641167496) + StringUtil.InParentheses(missingFiles.Count.ToString()) + ResourceStrings.GetString(1641167504);
				}
				StatusText.Text = text;
			}
		}

		public InputFileSettings GetFileSelection() {
			return settings;
		}

		/// <summary>
		/// The check compares references, so passing the same settings object again does not
		/// reload; after the current object's contents change, ReloadFiles and ApplyFilter have to
		/// be called directly.
		/// </summary>
		public void SetFileSelection(InputFileSettings value) {
			if (settings == value) {
				return;
			}
			settings = value;
			ReloadFiles();
			ApplyFilter();
		}

		public string GetDirectoryPath() {
			return directoryPath;
		}

		public void SetDirectoryPath(string value) {
			if (directoryPath == value) {
				return;
			}
			directoryPath = value;
			ReloadFiles();
			ApplyFilter();
		}

		/// <summary>
		/// Expects settings to be set. When no name is selected it focuses the list, shows an error
		/// and returns false; missing names count as selected.
		/// </summary>
		public bool ValidateFileSelection() {
			if (!GetFileSelection().GetFileNames().Any()) {
				FileListView.FocusPanel();
				MessageDialogs.ShowError(ResourceStrings.GetString(1641167585));
				return false;
			}
			return true;
		}

		private void ContextMenu_Opened(object sender, RoutedEventArgs e) {
			MenuItem openItem = (MenuItem)LogicalTreeHelper.FindLogicalNode(GetContextMenu(), ResourceStrings.GetString(1641167667));
			// The open item is enabled only while the cursor row lies within
			// 0..filesByName.Count-1 inclusive.
			openItem.IsEnabled = NumberUtil.IsBetween(FileListView.GetCursorRow(), 0, filesByName.Count - 1, true, true);
		}

		private void OpenFileMenuItem_Click(object sender, RoutedEventArgs e) {
			OpenSelectedFile();
		}

		private void OpenSelectedFile() {
			try {
				FileListItem file = FileListView.GetSelectedItem() as FileListItem;
				if (file == null) {
					return;
				}
				// Throwing here sends a missing file through the same error dialog as a launch
				// failure, with the message prefixed by a resource string.
				if (!File.Exists(file.FilePath)) {
					throw new Exception(ResourceStrings.GetString(1641168206) + file.FilePath + ResourceStrings.GetString(1641168046));
				}
				ProcessLauncher.Start(file.FilePath, null);
			} catch (Exception ex) {
				MessageDialogs.ShowError(ResourceStrings.GetString(1641168049) + ex.Message);
			}
		}

		private ContextMenu GetContextMenu() {
			return (ContextMenu)FindResource(ResourceStrings.GetString(1641167629));
		}
	}
}
