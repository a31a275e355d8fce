/*
 * Lets a source's import settings be edited and tried out before they are kept. ShowFile copies
 * the profile's settings into the controls and must run before the other public methods, which use
 * the file and settings fields. RefreshPreview validates the controls and writes them into the
 * copy. It then reads up to PreviewRows lines with every column and rebuilds the column checkboxes
 * from what it read. ApplySettings writes the controls into the copy and stores the copy in the
 * profile, so nothing reaches the file before it is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;

namespace App.Controls
{
    /// <summary>
    /// The body of the load-file dialog: the settings a source is read with (separator, encoding,
    /// decimal separator, header row, lines to skip and to read, quoting, errors, extra values, the
    /// columns to load) and a preview of its first rows, or of why they cannot be read. The settings
    /// are edited on a copy and handed to the file only when they are accepted.
    /// </summary>
    internal sealed class FileDialogPresenter : UserControl
    {
        /// <summary>
        /// The preview reads at most this many lines, whatever "lines to read" is set to, because
        /// the limit goes into the action and not into the settings copy.
        /// </summary>
        private const int PreviewRows = 100;

        private readonly SeparatorPanel separatorPanel = new SeparatorPanel();
        private readonly EncodingPicker encodingPicker = new EncodingPicker();
        private readonly EnumComboBox decimalSeparatorCombo = new EnumComboBox() { MinWidth = 80 };
        private readonly CheckBox headerCheckBox = new CheckBox() { Content = "The first row holds the column names" };
        private readonly CheckBox ignoreQuotingCheckBox = new CheckBox() { Content = "Ignore quotes" };
        private readonly CheckBox showErrorsCheckBox = new CheckBox() { Content = "Show values that do not fit as errors" };
        private readonly TextBox skipLinesBox = new TextBox() { Width = 50 };
        private readonly TextBox maxLinesBox = new TextBox() { Width = 50 };
        private readonly CheckBox extraColumnsCheckBox = new CheckBox() { Content = "Extra values of a row become new columns" };
        private readonly WrapPanel columnsPanel = new WrapPanel() { Margin = new Thickness(4) };
        private readonly DatasetGridControl preview = new DatasetGridControl();
        private readonly ErrorMessageView errorView = new ErrorMessageView() { Visibility = Visibility.Collapsed };
        private FileItem file;
        /// <summary>
        /// A clone made by ShowFile, which the controls edit until ApplySettings stores it back
        /// into the profile.
        /// </summary>
        private ImportSettings settings;

        public FileDialogPresenter()
        {
            Button previewButton = new Button() { Content = "Preview", MinWidth = 75 };
            previewButton.Click += (sender, e) => RefreshPreview();

            WrapPanel options = new WrapPanel();
            foreach (UIElement element in new UIElement[]
                {
                    Labeled("Separator", separatorPanel), Labeled("Encoding", encodingPicker), Labeled("Decimal separator", decimalSeparatorCombo),
                    Labeled("Lines to skip", skipLinesBox), Labeled("Lines to read (0: all)", maxLinesBox), headerCheckBox, ignoreQuotingCheckBox,
                    showErrorsCheckBox, extraColumnsCheckBox, previewButton
                })
            {
                ((FrameworkElement)element).Margin = new Thickness(4);
                options.Children.Add(element);
            }

            // The options and the column boxes dock to the top. The error view keeps the default
            // left dock, and the preview, as the last child, fills the rest. ShowPreview collapses
            // one of the two.
            DockPanel layout = new DockPanel();
            DockPanel.SetDock(options, Dock.Top);
            DockPanel.SetDock(columnsPanel, Dock.Top);
            layout.Children.Add(options);
            layout.Children.Add(columnsPanel);
            layout.Children.Add(errorView);
            layout.Children.Add(preview);
            Content = layout;
        }

        /// <summary>
        /// Shows the settings of the file.
        /// </summary>
        public void ShowFile(FileItem value)
        {
            file = value;
            // Cloned so that edits and previews change only this copy.
            settings = file.Profile.Settings().Clone();
            separatorPanel.SetSeparatorTypes(Array.Empty<TextSeparatorType>());
            separatorPanel.SetSeparator(settings.Separator());
            encodingPicker.SetEncoding(settings.Encoding());
            decimalSeparatorCombo.Initialize(settings.NumberSeparator());
            // The box asks for headers and the setting for their absence, so the value is inverted
            // here and again in ReadControls.
            headerCheckBox.IsChecked = !settings.ColumnsDontHaveHeaders();
            ignoreQuotingCheckBox.IsChecked = settings.IgnoreQuoting();
            showErrorsCheckBox.IsChecked = settings.ShowParsingErrors();
            skipLinesBox.Text = settings.SkipLines().ToString();
            maxLinesBox.Text = settings.MaxLines().ToString();
            extraColumnsCheckBox.IsChecked = settings.AddColumnsForExtraValues();
            // Drops the column boxes of an earlier file, so its column choice is not written into
            // this file's settings.
            columnsPanel.Children.Clear();
        }

        /// <summary>
        /// Reads the first rows of the source with the settings shown, with all its columns, whose
        /// names are then offered to check; a source that cannot be read shows why instead.
        /// </summary>
        public void RefreshPreview()
        {
            try
            {
                // Validating first keeps ReadControls from calling int.Parse on text that is not a
                // whole number.
                if (!ValidateSettings())
                {
                    return;
                }
                // Ticks made in the previous preview's boxes go into the copy first, so they
                // survive the rebuild below.
                ReadControls();
                ImportDelimitedTextAction action = settings.ToImportAction();
                action.MaxLines = new TypifiedNumber(PreviewRows);
                // Every column is read, so each one gets a box even when only some are chosen to
                // load.
                action.LoadAllColumns = true;
                List<FileLoadItem> items = action.InputFileDefinition.GetFilePaths().Select(path => new FileLoadItem(path)).ToList();
                Morph.FSContracts.Dataset dataset = action.ReadDataset(items, CancellationToken.None);
                columnsPanel.Children.Clear();
                columnsPanel.Children.Add(new TextBlock() { Text = "Columns to load:", Margin = new Thickness(0, 0, 4, 0) });
                foreach (Morph.FSContracts.Field field in dataset.Fields)
                {
                    // A box is ticked when all columns load or its name is listed. For example,
                    // LoadAllColumns false with names [A] and fields A and B ticks only A. Tag
                    // keeps the name for ReadControls.
                    columnsPanel.Children.Add(new CheckBox() { Content = new TextBlock() { Text = field.Name }, Tag = field.Name, Margin = new Thickness(0, 0, 8, 0), IsChecked = settings.LoadAllColumns() || settings.ColumnNames().Contains(field.Name) });
                }
                // No paths gives the no-match text. Otherwise each failed item gives one line of
                // "path: message", and no failures give an empty text, which shows the grid.
                ShowPreview(dataset, items.Count == 0 ? CSViewer.UIText.NoFileMatches : string.Join(Environment.NewLine, items.Where(item => item.IsFailed).Select(item => item.FilePath + ": " + item.ErrorMessage)));
            }
            catch (Exception ex)
            {
                // An exception while reading shows its message in place of the grid, with no
                // dataset loaded.
                ShowPreview(null, ex.Message);
            }
        }

        /// <summary>
        /// error must not be null: an empty one shows the grid and hides the error view, and any
        /// other text does the reverse.
        /// </summary>
        private void ShowPreview(Morph.FSContracts.IDataset dataset, string error)
        {
            preview.LoadDataset(dataset);
            errorView.Text = error;
            WpfUtil.SetVisibility(error.Length == 0, preview);
            WpfUtil.SetVisibility(error.Length > 0, errorView);
        }

        /// <summary>
        /// Whether the settings shown can be used.
        /// </summary>
        public bool ValidateSettings()
        {
            int lines;
            // The checks run in order, and the first bad box gets the focus and the message, so
            // the checks after it, the separator's included, do not run.
            if (!int.TryParse(skipLinesBox.Text, out lines) || lines < 0)
            {
                skipLinesBox.Focus();
                MessageDialogs.ShowError("The lines to skip must be a whole number, 0 or more.", this);
                return false;
            }
            if (!int.TryParse(maxLinesBox.Text, out lines) || lines < 0)
            {
                maxLinesBox.Focus();
                MessageDialogs.ShowError("The lines to read must be a whole number, 0 or more.", this);
                return false;
            }
            return separatorPanel.ValidateCustomSeparator();
        }

        /// <summary>
        /// Hands the settings shown to the file.
        /// </summary>
        public void ApplySettings()
        {
            // There is no validation here: unless ValidateSettings returned true, int.Parse in
            // ReadControls throws on the box text.
            ReadControls();
            file.Profile.Settings(settings);
        }

        private void ReadControls()
        {
            settings.NumberSeparator(decimalSeparatorCombo.SelectedEnumValue<DecimalSeparator>());
            // IsChecked is null only when the box is indeterminate, and both != true and == true
            // count that as unticked.
            settings.ColumnsDontHaveHeaders(headerCheckBox.IsChecked != true);
            settings.IgnoreQuoting(ignoreQuotingCheckBox.IsChecked == true);
            settings.ShowParsingErrors(showErrorsCheckBox.IsChecked == true);
            settings.SkipLines(int.Parse(skipLinesBox.Text));
            settings.MaxLines(int.Parse(maxLinesBox.Text));
            settings.AddColumnsForExtraValues(extraColumnsCheckBox.IsChecked == true);
            // Without a preview there are no column names to check, and the columns stay as they were.
            List<CheckBox> columns = columnsPanel.Children.OfType<CheckBox>().ToList();
            if (columns.Count > 0)
            {
                // LoadAllColumns is true only when every box is ticked, and the ticked names
                // replace the old list either way. For example, A ticked and B not gives false and
                // [A].
                settings.LoadAllColumns(columns.All(box => box.IsChecked == true));
                settings.ColumnNames().Clear();
                settings.ColumnNames().AddRange(columns.Where(box => box.IsChecked == true).Select(box => (string)box.Tag));
            }
        }

        /// <summary>
        /// Puts the label, vertically centred with a gap of 4, to the left of the control.
        /// </summary>
        private static StackPanel Labeled(string label, UIElement control)
        {
            StackPanel panel = new StackPanel() { Orientation = Orientation.Horizontal };
            panel.Children.Add(new TextBlock() { Text = label, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0) });
            panel.Children.Add(control);
            return panel;
        }
    }
}
