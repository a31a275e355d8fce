/*
 * A resizable modal dialog that shows one FileItem through its Presenter and reports whether the
 * user accepted it. ShowFileDialog creates it, sets the file, owner, auto-load flag and optional
 * title, and returns true only after OK passes validation. The saved location and size are
 * restored in the constructor and saved again in OnClosing. When the window loads, it shows the
 * file and, if auto-load is on and the source has a path, refreshes the preview.
 */
namespace App.Controls
{
    using System;
    using System.ComponentModel;
    using System.Windows;

    internal sealed partial class FileDialog : OwnedDialogWindow
    {
        private FileItem selectedFile;
        private bool autoLoad;

        public FileDialog()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(this.OnDialogLoaded);
            this.RestoreLocationAndSize();
        }

        public FileItem GetSelectedFile() => 
            this.selectedFile;

        public void SetSelectedFile(FileItem file)
        {
            this.selectedFile = file;
        }

        public bool IsAutoLoad() => 
            this.autoLoad;

        public void SetAutoLoad(bool value)
        {
            this.autoLoad = value;
        }

        private void OnDialogLoaded(object sender, EventArgs e)
        {
            // The minimize and maximize buttons are removed once the window exists. Resizing is
            // still possible through the grip set in OnInitialized.
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMinimizeButton(this);
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMaximizeButton(this);
            // The file is shown first, so the preview refresh below works on the file that is now
            // displayed.
            this.ApplySelectedFile();
            if (this.IsAutoLoad() && !string.IsNullOrEmpty(this.GetSelectedFile().Source.GetFirstFullPathOrEmpty()))
            {
                this.Presenter.RefreshPreview();
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Manual sizing keeps the restored size from being overridden by the content's size.
            base.SizeToContent = SizeToContent.Manual;
            base.ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            this.SaveLocationAndSize();
            base.OnClosing(e);
        }

        private void ApplySelectedFile()
        {
            try
            {
                // Any error here is reported and the dialog stays open rather than failing to
                // load.
                this.Presenter.ShowFile(this.GetSelectedFile());
            }
            catch (Exception exception)
            {
                base.ReportError(exception, null);
            }
        }

        private bool TryAccept()
        {
            // Settings are applied only after they validate. A failed validation returns false and
            // leaves the dialog open.
            if (!this.Presenter.ValidateSettings())
            {
                return false;
            }
            this.Presenter.ApplySettings();
            return true;
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.TryAccept())
                {
                    // In WPF, setting DialogResult to true closes the window, which runs OnClosing
                    // and saves the layout.
                    base.DialogResult = true;
                }
            }
            catch (Exception exception)
            {
                base.ReportError(exception, null);
            }
        }

        private void RestoreLocationAndSize()
        {
            // Restore and save use the same configuration setting. Restore passes false as the
            // third argument.
            WindowLayout.Sync(this, AppStartup.GetConfiguration().LoadFileDialogLocationAndSize, false);
        }

        private void SaveLocationAndSize()
        {
            WindowLayout.Sync(this, AppStartup.GetConfiguration().LoadFileDialogLocationAndSize);
        }

        public static bool ShowFileDialog(FileItem file, Window owner, bool autoLoad, string title)
        {
            FileDialog dialog = new FileDialog();
            dialog.SetSelectedFile(file);
            dialog.Owner = owner;
            dialog.SetAutoLoad(autoLoad);
            // A null or empty title keeps the title the window already has.
            if (!string.IsNullOrEmpty(title))
            {
                dialog.Title = title;
            }
            // ShowDialog returns a nullable bool, so comparing with true turns both null and false
            // into false.
            return dialog.ShowDialog() == true;
        }
    }
}
