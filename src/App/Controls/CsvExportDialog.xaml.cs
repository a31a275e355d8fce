using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;

namespace App.Controls
{
    /// <summary>
    /// Interaction logic for CsvExportDialog.xaml
    /// </summary>
    internal sealed partial class TextFileDialog : OwnedDialogWindow
    {
        /// <summary>
        /// This is set through SetDocument before the dialog loads; Initialize and SaveToDocument
        /// read it without a null check.
        /// </summary>
        private ExportSettings document;
        /// <summary>
        /// This is true while the controls are filled from the settings, so change handlers skip
        /// UpdateControl until every control holds its value.
        /// </summary>
        private Boolean isInitializing;

        /* Constructor. */
        public TextFileDialog()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            this.FileEditor.SetDialogTitle("Export");
            this.FileEditor.SetDefaultExtension(".csv");
        }

        /* Gets the settings edited by this dialog. */
        public ExportSettings GetDocument()
        {
            return this.document;
        }

        /* Sets the settings edited by this dialog. */
        public void SetDocument(ExportSettings document)
        {
            this.document = document;
        }

        /* Loaded. */
        private void OnLoaded(Object sender, System.Windows.RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);
            this.Initialize();
        }

        /* Override to set the size to content and allow resizing. */
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            this.SizeToContent = SizeToContent.Height;
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        /* Initializes all of the controls. */
        private void Initialize()
        {
            this.isInitializing = true;
            // Sets the file path text.
            this.InitializePath(this.GetDocument().FileName);
            // The panel offers every separator type, as the load dialog does, before the stored
            // separator is applied to it.
            this.SeparatorPanel.SetSeparatorTypes(Array.Empty<TextSeparatorType>());
            this.InitializeTextSeparator(this.GetDocument().GetTextSeparator());
            this.InitializeDecimalSeparator(this.GetDocument().GetDecimalSeparator());
            this.InitializeWrapTextMode(this.GetDocument().GetWrapTextMode());
            this.InitializeTextEncoding(this.GetDocument().GetTextEncoding());
            // The byte order mark setting is only loaded when the stored encoding can write one;
            // otherwise the check box keeps its default.
            if (this.GetTextEncoding().CanWriteBom)
            {
                this.InitializeWriteBom(this.GetDocument().GetWriteBom());
            }
            this.InitializeTrimCheckbox(this.GetDocument().GetTrimValues());
            this.isInitializing = false;
            // This runs once after initialization, because the change handlers were suppressed
            // while the values were set.
            this.UpdateControl();
        }

        /* Writes the chosen values to the settings. */
        public void SaveToDocument()
        {
            this.GetDocument().FileName = GetPath();
            this.GetDocument().SetTextSeparator(GetTextSeparator());
            this.GetDocument().SetDecimalSeparator(GetDecimalSeparator());
            this.GetDocument().SetWrapTextMode(GetWrapTextMode());
            this.GetDocument().SetTextEncoding(GetTextEncoding());
            // The byte order mark is only saved when the chosen encoding supports it, leaving the
            // stored value unchanged otherwise.
            if (GetTextEncoding().CanWriteBom)
            {
                this.GetDocument().SetWriteBom(GetWriteBom());
            }
            this.GetDocument().SetTrimValues(GetTrimValues());
        }

        /* Gets whether the entered values are valid. */
        public Boolean Validate()
        {
            if (!this.FileEditor.ValidateForDialog(true, null))
            {
                return false;
            }
            if (!this.SeparatorPanel.ValidateCustomSeparator())
            {
                return false;
            }
            return true;
        }

        /* Accepts. */
        private void Accept()
        {
            // A failure while saving is reported and leaves DialogResult unset, so the dialog
            // stays open.
            try
            {
                if (Validate())
                {
                    SaveToDocument();
                    // Setting DialogResult closes the modal dialog; it is only reached when
                    // validation and saving both succeed.
                    DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                this.ReportError(ex, null);
            }
        }

        /* Hides or shows controls as appropriate. */
        private void UpdateControl()
        {
            WpfUtil.SetVisibility(GetTextEncoding().CanWriteBom, new UIElement[] { this.BomCheckBox });
            WpfUtil.SetVisibility(GetWrapTextMode() == WrapTextMode.FixedWidth, new UIElement[] { this.WrapPanel });
            // The browse button opens the entered file, so it is disabled while the path is empty.
            WpfUtil.EnableControls(!String.IsNullOrEmpty(GetPath()), new UIElement[] { this.BrowseButton });
        }

        /* Occurs when text changes. */
        private void OnTextChanged(Object sender, TextChangedEventArgs e)
        {
            if (!this.isInitializing)
            {
                this.UpdateControl();
            }
        }

        /* Opens the chosen file. */
        private void OnOpenFileClick(Object sender, RoutedEventArgs e)
        {
            ProcessLauncher.Start(GetPath(), null);
        }

        /* Occurs when a value changes. */
        private void OnValueChanged(Object sender, EventArgs e)
        {
            if (!this.isInitializing)
            {
                this.UpdateControl();
            }
        }

        /* Selection Changed. */
        private void OnSelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            if (!this.isInitializing)
            {
                this.UpdateControl();
            }
        }

        /* Ok Button Click. */
        private void OkButton_Click(Object sender, RoutedEventArgs e)
        {
            Accept();
        }

        /* Gets the current path. */
        private String GetPath()
        {
            return this.FileEditor.Text;
        }

        /* Sets the passed in path. */
        private void InitializePath(String text)
        {
            this.FileEditor.Text = text;
        }

        /* Gets the currently selected text separator. */
        private TextSeparator GetTextSeparator()
        {
            return this.SeparatorPanel.GetSeparator();
        }

        /* Initializes the passed in text separator. */
        private void InitializeTextSeparator(TextSeparator textSeparator)
        {
            this.SeparatorPanel.SetSeparator(textSeparator);
        }

        /* Gets the currently selected decimal separator. */
        private DecimalSeparator GetDecimalSeparator()
        {
            return this.DecimalSeparatorCombo.SelectedEnumValue<DecimalSeparator>();
        }

        /* Initializes the passed in decimal separator. */
        private void InitializeDecimalSeparator(DecimalSeparator decimalSeparator)
        {
            this.DecimalSeparatorCombo.Initialize(decimalSeparator);
        }

        /* Gets the currently selected wrap mode. */
        private WrapTextMode GetWrapTextMode()
        {
            return this.WrapModeCombo.SelectedEnumValue<WrapTextMode>();
        }

        /* Initializes the passed in wrap mode. */
        private void InitializeWrapTextMode(WrapTextMode wrapTextMode)
        {
            this.WrapModeCombo.Initialize(wrapTextMode);
        }

        /* Gets the currently selected text encoding. */
        private TextEncoding GetTextEncoding()
        {
            return this.EncodingPicker.GetEncoding();
        }

        /* Initializes the passed in text encoding. */
        private void InitializeTextEncoding(TextEncoding textEncoding)
        {
            this.EncodingPicker.SetEncoding(textEncoding);
        }

        /* Gets whether or not to write the byte order mark. */
        private Boolean GetWriteBom()
        {
            // IsChecked is read with .Value, so a check box in the indeterminate state would throw
            // here.
            return this.BomCheckBox.IsChecked.Value;
        }

        /* Initializes the passed in bool for writing the byte order mark. */
        private void InitializeWriteBom(Boolean writeBom)
        {
            this.BomCheckBox.IsChecked = writeBom;
        }

        /* Gets whether or not to trim the values. */
        private Boolean GetTrimValues()
        {
            return this.AppendNewlineCheckBox.IsChecked.Value;
        }

        /* Initializes the passed in bool for trimming the values. */
        private void InitializeTrimCheckbox(Boolean trimValues)
        {
            this.AppendNewlineCheckBox.IsChecked = trimValues;
        }

        /* Shows this dialog. */
        public static Boolean ShowDialog(ExportSettings document, Window owner)
        {
            var dialog = new TextFileDialog
            {
                Owner = owner
            };
            dialog.SetDocument(document);
            // ShowDialog returns a nullable result; only an explicit true counts as accepted.
            return dialog.ShowDialog() == true;
        }
    }
}
