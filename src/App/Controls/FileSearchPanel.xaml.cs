/*
 * A panel that lists the files under a root folder that match a search text, an extension and a
 * match mode, with name, size, modified and path columns. A settings object supplies the starting
 * text, extension and mode. The mode goes back to it as soon as it changes, while the text and
 * extension go back through ApplySettings. The text, extension and mode change handlers each call
 * RunSearch, which rebuilds the list from InputFileSettings.ListMatchingFiles and shows any
 * exception in an error banner instead. A context menu passes the selected file to ProcessLauncher
 * after checking that it exists.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using CSViewer;
using FileDefinition = CSViewer.FileDefinition;
using Morph.CSContracts.Util;

namespace App.Controls {
    internal sealed partial class FileSearchPanel: UserControl {
        /// <summary>
        /// SetSearchSettings must run before ApplySettings or a mode change, because both
        /// dereference this field.
        /// </summary>
        InputFileSettings searchSettings = null!;
        string searchRoot = string.Empty;
        string extensionFilter = string.Empty;
        /// <summary>
        /// The rows currently shown; the context menu compares the cursor row against this count.
        /// </summary>
        List<FileDefinition.FileListItem> files = new List<FileDefinition.FileListItem>();

        public FileSearchPanel() {
            InitializeComponent();
            InitializeFileList();
        }
        public string GetSearchRoot() {
            return searchRoot;
        }
        public void SetSearchRoot(string folder) {
            searchRoot = folder;
        }
        void InitializeFileList() {
            fileList.SetItemType(typeof(FileDefinition.FileListItem));
            fileList.SetTypeAheadProperty(nameof(FileDefinition.FileListItem.FileName));
            fileList.GetColumns().Clear();
            fileList.AddColumn(nameof(FileDefinition.FileListItem.FileName), nameof(FileDefinition.FileListItem.FileName), 250, TextAlignment.Left, nameof(FileDefinition.FileListItem.FilePath));
            fileList.AddColumn(nameof(FileDefinition.FileListItem.Size), nameof(FileDefinition.FileListItem.Size), 50, TextAlignment.Left, string.Empty);
            fileList.AddColumn(nameof(FileDefinition.FileListItem.Modified), nameof(FileDefinition.FileListItem.Modified), 100, TextAlignment.Right, nameof(FileDefinition.FileListItem.Modified));
            fileList.AddColumn(nameof(FileDefinition.FileListItem.FilePath), nameof(FileDefinition.FileListItem.FilePath), 150, TextAlignment.Left, nameof(FileDefinition.FileListItem.FilePath));
            fileList.ContextMenu = GetFileContextMenu();
        }
        public InputFileSettings GetSearchSettings() {
            return searchSettings;
        }
        public void SetSearchSettings(InputFileSettings? settings) {
            // Reference comparison: passing the same settings object again skips reloading the
            // controls from it.
            if (searchSettings == settings) {
                return;
            } else {
                searchSettings = settings!;
            }
            SetSearchText(searchSettings.GetSearchString());
            SetSelectedExtension(searchSettings.GetSearchExtension());
            SetViewMode(searchSettings.GetSearchMode());
            // The extension box and its label are shown only in plain-text mode.
            UpdateExtensionVisibility();
            UpdateModeLabel();
        }
        void UpdateExtensionVisibility() {
            WpfUtil.SetVisibility((GetViewMode() == TextMatchMode.PlainText), plainTextLabel, extensionBox);
        }
        void UpdateModeLabel() {
            modeLabel.Text = HelperUtil.Choose<string>((int) GetViewMode(), UIText.SearchFiles, UIText.PreviewByExtension, UIText.PreviewByFolderType);
        }
        public void RunSearch() {
            try {
                files = new List<FileDefinition.FileListItem>();
                // With no settings or a blank root, no search runs: the empty list is still set,
                // and the count reports zero files.
                if (GetSearchSettings() != null && GetSearchRoot() != null && !string.IsNullOrWhiteSpace(GetSearchRoot())) {
                    foreach (string path in InputFileSettings.ListMatchingFiles(GetSearchRoot(), GetSearchText(), GetSelectedExtension(), GetViewMode())) {
                        FileInfo file = new FileInfo(path);
                        files.Add(new FileDefinition.FileListItem(file.FullName, file.Length, file.LastWriteTime));
                    }
                }
                fileList.SetItems(files);
                countText.Text = ContractsUtil.QuantityString(files.Count, UIText.File) + UIText.InFilesWithFileType;
                WpfUtil.SetVisibility(false, errorBanner);
            } catch (Exception ex) {
                fileList.SetItems(null);
                fileList.ResetView(false, true);
                countText.Text = string.Empty;
                errorBanner.Text = ex.Message;
                WpfUtil.SetVisibility(true, errorBanner);
            }
        }
        public string GetExtensionFilter() {
            return extensionFilter;
        }
        public void SetExtensionFilter(string mask) {
            extensionFilter = mask;
            // The mask is split on semicolons and the "all" text goes in at index 0 and is
            // selected; for example "*.csv;*.txt" gives All, *.csv, *.txt with All selected.
            var list = new List<string>(extensionFilter.Split(';'));
            list.Insert(0, UIText.All);
            extensionBox.ItemsSource = list;
            extensionBox.SelectedIndex = 0;
        }
        string GetSearchText() {
            return pathBox.Text;
        }
        void SetSearchText(string text) {
            pathBox.Text = text;
        }
        public string GetSelectedExtension() {
            // Returns the selected entry's string form, which is the "all" text when the first
            // entry from SetExtensionFilter is selected.
            return extensionBox.SelectedValue.ToString()!;
        }
        public void SetSelectedExtension(string ext) {
            extensionBox.SelectedValue = ext;
        }
        public TextMatchMode GetViewMode() {
            // The mode is the selector's index, so the selector's items must be in the same order
            // as the TextMatchMode values.
            return (TextMatchMode) viewModeSelector.SelectedIndex;
        }
        public void SetViewMode(TextMatchMode mode) {
            viewModeSelector.SelectedIndex = (int) mode;
        }
        public bool ApplySettings() {
            // Writes back only the text and extension, because ViewMode_Changed already stores the
            // mode; the result is always true.
            GetSearchSettings().SetSearchString(pathBox.Text);
            GetSearchSettings().SetSearchExtension(GetSelectedExtension());
            return true;
        }
        void ViewMode_Changed(object sender, EventArgs e) {
            // The mode is stored in the settings at once, unlike the text and extension.
            GetSearchSettings().SetSearchMode(GetViewMode());
            UpdateExtensionVisibility();
            UpdateModeLabel();
            RunSearch();
        }
        void ChooseFolder_TextChanged(object sender, TextChangedEventArgs e) {
            RunSearch();
        }
        void ChooseExtension_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            RunSearch();
        }
        /// <summary>
        /// Enables the open item only when the cursor row lies between 0 and files.Count minus 1
        /// inclusive; with 5 files, rows 0 to 4 enable it and -1 disables it.
        /// </summary>
        void FilesOfTypeContextMenu_Opened(object sender, RoutedEventArgs e) {
            ((MenuItem) LogicalTreeHelper.FindLogicalNode(GetFileContextMenu(), UIText.OpenFileForAudit)).IsEnabled = NumberUtil.IsBetween<int>(fileList.GetCursorRow(), 0, files.Count - 1, true, true);
        }
        void OpenFileForAudit_Click(object sender, RoutedEventArgs e) {
            OpenFileForAudit();
        }
        void OpenFileForAudit() {
            try {
                // Does nothing when there is no selection or the selection is not a file row.
                if (!(fileList.GetSelectedItem() is FileDefinition.FileListItem file)) {
                    return;
                }
                if (!File.Exists(file.FilePath)) {
                    // A missing file is reported through the same error dialog as a launch
                    // failure.
                    throw new Exception(UIText.FileDoesNotExist + file.FilePath + ".");
                }
                ProcessLauncher.Start(file.FilePath, null);
            } catch (Exception ex) {
                MessageDialogs.ShowError(UIText.AuditErrorMessage + ex.Message);
            }
        }
        ContextMenu GetFileContextMenu() {
            return (ContextMenu) FindResource("FileListContextMenu");
        }
    }
} //Namespace
