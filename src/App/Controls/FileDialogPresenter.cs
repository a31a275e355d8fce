using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;

namespace App.Controls
{
    /// <summary>
    /// The body of the load-file dialog: the settings a source is read with (separator, encoding,
    /// decimal separator, header row, lines to skip, quoting, errors) and a preview of its first rows.
    /// The settings are edited on a copy and handed to the file only when they are accepted.
    /// </summary>
    internal sealed class FileDialogPresenter : UserControl
    {
        private const int PreviewRows = 100;

        private readonly SeparatorPanel separatorPanel = new SeparatorPanel();
        private readonly EncodingPicker encodingPicker = new EncodingPicker();
        private readonly EnumComboBox decimalSeparatorCombo = new EnumComboBox() { MinWidth = 80 };
        private readonly CheckBox headerCheckBox = new CheckBox() { Content = "The first row holds the column names" };
        private readonly CheckBox ignoreQuotingCheckBox = new CheckBox() { Content = "Ignore quotes" };
        private readonly CheckBox showErrorsCheckBox = new CheckBox() { Content = "Show values that do not fit as errors" };
        private readonly TextBox skipLinesBox = new TextBox() { Width = 50 };
        private readonly DatasetGridControl preview = new DatasetGridControl();
        private FileItem file;
        private ImportSettings settings;

        public FileDialogPresenter()
        {
            Button previewButton = new Button() { Content = "Preview", MinWidth = 75 };
            previewButton.Click += (sender, e) => bbw();

            WrapPanel options = new WrapPanel();
            foreach (UIElement element in new UIElement[]
                {
                    Labeled("Separator", separatorPanel), Labeled("Encoding", encodingPicker), Labeled("Decimal separator", decimalSeparatorCombo),
                    Labeled("Lines to skip", skipLinesBox), headerCheckBox, ignoreQuotingCheckBox, showErrorsCheckBox, previewButton
                })
            {
                ((FrameworkElement)element).Margin = new Thickness(4);
                options.Children.Add(element);
            }

            DockPanel layout = new DockPanel();
            DockPanel.SetDock(options, Dock.Top);
            layout.Children.Add(options);
            layout.Children.Add(preview);
            Content = layout;
        }

        /// <summary>
        /// Shows the settings of the file.
        /// </summary>
        public void bbr(FileItem value)
        {
            file = value;
            settings = file.Profile.Settings().Clone3();
            separatorPanel.SetSeparatorTypes(Array.Empty<TextSeparatorType>());
            separatorPanel.SetSeparator(settings.Separator());
            encodingPicker.SetEncoding(settings.Encoding());
            decimalSeparatorCombo.Initialize(settings.NumberSeparator());
            headerCheckBox.IsChecked = !settings.ColumnsDontHaveHeaders();
            ignoreQuotingCheckBox.IsChecked = settings.IgnoreQuoting();
            showErrorsCheckBox.IsChecked = settings.ShowParsingErrors();
            skipLinesBox.Text = settings.SkipLines().ToString();
        }

        /// <summary>
        /// Reads the first rows of the source with the settings shown.
        /// </summary>
        public void bbw()
        {
            try
            {
                if (!cer())
                {
                    return;
                }
                ReadControls();
                ImportDelimitedTextAction action = settings.ToImportAction();
                action.MaxLines = new TypifiedNumber(PreviewRows);
                preview.LoadDataset(action.ReadDataset(action.InputFileDefinition.GetFilePaths().Select(path => new FileLoadItem(path)).ToList(), CancellationToken.None));
            }
            catch (Exception ex)
            {
                MessageDialogs.ShowError(ex.Message, this);
            }
        }

        /// <summary>
        /// Whether the settings shown can be used.
        /// </summary>
        public bool cer()
        {
            int lines;
            if (!int.TryParse(skipLinesBox.Text, out lines) || lines < 0)
            {
                skipLinesBox.Focus();
                MessageDialogs.ShowError("The lines to skip must be a whole number, 0 or more.", this);
                return false;
            }
            return separatorPanel.ValidateCustomSeparator();
        }

        /// <summary>
        /// Hands the settings shown to the file.
        /// </summary>
        public void bbs()
        {
            ReadControls();
            file.Profile.Settings(settings);
        }

        private void ReadControls()
        {
            settings.NumberSeparator(decimalSeparatorCombo.SelectedEnumValue<DecimalSeparator>());
            settings.ColumnsDontHaveHeaders(headerCheckBox.IsChecked != true);
            settings.IgnoreQuoting(ignoreQuotingCheckBox.IsChecked == true);
            settings.ShowParsingErrors(showErrorsCheckBox.IsChecked == true);
            settings.SkipLines(int.Parse(skipLinesBox.Text));
        }

        private static StackPanel Labeled(string label, UIElement control)
        {
            StackPanel panel = new StackPanel() { Orientation = Orientation.Horizontal };
            panel.Children.Add(new TextBlock() { Text = label, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0) });
            panel.Children.Add(control);
            return panel;
        }
    }
}
