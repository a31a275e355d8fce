using System;

namespace App.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using Morph.CSContracts.Util;

    /// <summary>
    /// Interaction logic for SelectionDialog.xaml
    /// </summary>
    internal sealed partial class SelectionDialog : OwnedDialogWindow
    {
        /// <summary>
        /// The initial search settings.
        /// </summary>
        private InputFileSettings settings;

        /// <summary>
        /// The file-extension filter handed to the search panel.
        /// </summary>
        private string extensionFilter;

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectionDialog" /> class.
        /// </summary>
        public SelectionDialog()
        {
            // Start with an empty string rather than null so a dialog opened without an extension filter
            // passes a non-null value to the search panel.
            extensionFilter = string.Empty;
            this.InitializeComponent();
            // Select the first mode before any settings arrive; InitializeForm later replaces it
            // with the mode stored in the settings.
            ModeToggle.ApplySelectedIndex(0);

            // Settings are applied on Loaded rather than here, because SetSettings is only called
            // after the constructor has run.
            this.Loaded += this.OnLoaded;
        }

        /// <summary>
        /// Gets or sets search settings.
        /// </summary>
        public InputFileSettings GetSettings()
        {
            return settings;
        }

        /// <summary>
        /// Sets search settings.
        /// </summary>
        public void SetSettings(InputFileSettings value)
        {
            settings = value;
        }

        /// <summary>
        /// Gets the extension filter.
        /// </summary>
        public string GetExtensionFilter()
        {
            return extensionFilter;
        }

        /// <summary>
        /// Sets the extension filter.
        /// </summary>
        public void SetExtensionFilter(string mask)
        {
            extensionFilter = mask;
        }

        /// <summary>
        /// Handle form loaded event.
        /// </summary>
        private void OnLoaded(object sender, System.EventArgs e)
        {
            // The dialog is owned and modal, so only the close box is kept on its title bar.
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);

            // This needs settings to be set, since InitializeForm dereferences GetSettings() with
            // no null check; ShowSelectionDialog only calls SetSettings when its argument is not
            // null.
            this.InitializeForm();
        }

        /// <inheritdoc />
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            // Fix the size and add a grip so the user can resize the dialog; the resize mode is
            // set after base initialization so it takes effect.
            this.SizeToContent = SizeToContent.Manual;
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        /// <summary>
        /// Sets tab pages visibility.
        /// </summary>
        private void UpdatePanelVisibility()
        {
            WpfUtil.SetVisibility(this.GetSelectionMode() == SelectionMode2.MultipleSelect, this.MultipleSelectPanel);
            WpfUtil.SetVisibility(this.GetSelectionMode() == SelectionMode2.MultipleSearch, this.MultipleSearchPanel);
        }

        /// <summary>
        /// Initialize this form.
        /// </summary>
        private void InitializeForm()
        {
            try
            {
                // An empty or null stored folder falls back to the user's Personal folder, so the
                // path box is never empty on load.
                this.SetSearchBoxText(string.IsNullOrEmpty(this.GetSettings().GetFolderPath()) ? Environment.GetFolderPath(Environment.SpecialFolder.Personal) : this.GetSettings().GetFolderPath());

                this.MultipleSelectPanel.SetFileSelection(this.GetSettings());
                this.MultipleSearchPanel.SetSearchSettings(this.GetSettings());
                this.MultipleSearchPanel.SetExtensionFilter(this.GetExtensionFilter());
                // The mode is restored after both panels have their settings, so the mode-change
                // handler that may fire here sees panels that are already filled.
                this.SetSelectionMode(this.GetSettings().GetMode());
                this.UpdatePanelVisibility();
                this.SetOptionChecked(this.GetSettings().GetIncludeFilePaths());

                // Load the active panel once with the restored path, because the path box's
                // TextChanged handler is not attached yet.
                this.ApplySearchPath();

                // Attach the handler last, so that setting the path and mode above does not clear
                // the stored file names.
                this.SearchBox.TextChanged += this.OnSearchTextChanged;
            }
            catch (Exception ex)
            {
                // Any failure while loading is reported, and the dialog stays open with whatever
                // state was set before the failure.
                this.ReportError(ex, null);
            }
        }

        /// <summary>
        /// Paste selected tab page's relative settings to search settings object.
        /// </summary>
        private void ApplySearchPath()
        {
            // Only the visible panel is refreshed; the other one picks up the path when the mode
            // is switched back to it.
            if (this.GetSelectionMode() == SelectionMode2.MultipleSelect)
            {
                this.MultipleSelectPanel.SetDirectoryPath(this.GetSearchBoxText());
                this.MultipleSelectPanel.ReloadFiles();
                this.MultipleSelectPanel.ApplyFilter();
            }
            else
            {
                this.MultipleSearchPanel.SetSearchRoot(this.GetSearchBoxText());
                this.MultipleSearchPanel.RunSearch();
            }
        }

        /// <summary>
        /// Handle tab page selected index change.
        /// </summary>
        private void OnModeChanged(object sender, System.EventArgs e)
        {
            this.UpdatePanelVisibility();
            this.ApplySearchPath();
        }

        /// <summary>
        /// Clear search results when search path has been changed.
        /// </summary>
        private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            // A new path makes the earlier file choices invalid, so they are dropped before the
            // panel reloads.
            this.GetSettings().GetFileNames().Clear();
            this.ApplySearchPath();
        }

        /// <summary>
        /// Validates user inputs.
        /// </summary>
        private bool ValidateInput()
        {
            // An empty path stops the OK action here, before any settings are written.
            if (!InputValidation.RequireText(this.SearchBox, "路徑(&P):", false, null))
            {
                return false;
            }

            // Settings are changed only after the path check passes, but they are written even if
            // the panel check below later fails.
            this.GetSettings().SetFolderPath(this.SearchBox.Text);
            this.GetSettings().SetIncludeFilePaths(this.IsOptionChecked());

            // The stored mode always matches the panel that was checked, so the mode and file list
            // saved together stay consistent.
            if (this.GetSelectionMode() == SelectionMode2.MultipleSelect)
            {
                this.GetSettings().SetMode(SelectionMode2.MultipleSelect);
                return this.MultipleSelectPanel.ValidateFileSelection();
            }

            this.GetSettings().SetMode(SelectionMode2.MultipleSearch);
            return this.MultipleSearchPanel.ApplySettings();
        }


        /// <summary>
        /// Handles OK button clicked event.
        /// </summary>
        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.ValidateInput())
                {
                    // Setting DialogResult closes the dialog; on failed checks it stays open so
                    // the user can correct the input.
                    this.DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                this.ReportError(ex, null);
            }
        }

        /// <summary>
        /// Gets selected tab index.
        /// </summary>
        public SelectionMode2 GetSelectionMode()
        {
            // Any index other than 0, including -1 when nothing is selected, counts as search
            // mode.
            if (this.ModeToggle.FindSelectedIndex() != 0)
            {
                return SelectionMode2.MultipleSearch;
            }

            return SelectionMode2.MultipleSelect;
        }

        /// <summary>
        /// Sets selected tab index.
        /// </summary>
        public void SetSelectionMode(SelectionMode2 mode)
        {
            this.ModeToggle.ApplySelectedIndex(mode == SelectionMode2.MultipleSelect ? 0 : 1);
        }

        /// <summary>
        /// Gets path.
        /// </summary>
        public string GetSearchBoxText()
        {
            return this.SearchBox.Text;
        }

        /// <summary>
        /// Sets path.
        /// </summary>
        public void SetSearchBoxText(string text)
        {
            this.SearchBox.Text = text;
        }

        /// <summary>
        /// Gets whether file paths are included.
        /// </summary>
        public bool IsOptionChecked()
        {
            // This throws if IsChecked is null, so the check box must not be in the indeterminate
            // state.
            return this.OptionCheckBox.IsChecked.Value;
        }

        /// <summary>
        /// Sets whether file paths are included.
        /// </summary>
        public void SetOptionChecked(bool isChecked)
        {
            this.OptionCheckBox.IsChecked = isChecked;
        }

        /// <summary>
        /// Display and execute this form.
        /// </summary>
        public static bool ShowSelectionDialog(InputFileSettings settings, string extensionFilter, Window owner)
        {
            SelectionDialog dialog = new SelectionDialog
            {
                Owner = owner
            };
            dialog.SetExtensionFilter(extensionFilter);

            if (settings != null)
            {
                dialog.SetSettings(settings);
            }

            // ShowDialog returns false for Cancel or the close box, so the caller gets true only
            // after OK passes the checks.
            return dialog.ShowDialog().Value;
        }
    }
}
