/*
 * Displays a modal error window with a summary line and, when an exception is supplied, a text
 * block of its message, type and stack trace, followed by the same three parts for its direct
 * inner exception. The summary and exception are stored through setters before the window loads,
 * and OnLoaded reads them to fill the controls. ShowError is the entry point that builds the
 * dialog, supplies fallback title and summary text when they are empty, and swallows
 * InvalidOperationException so reporting an error does not raise another one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;

namespace App.Controls
{
    /// <summary>
    /// Interaction logic for ErrorDialog.xaml
    /// </summary>
    internal sealed partial class ErrorDialog : OwnedDialogWindow
    {
        private string summary;
        private Exception exception;

        public ErrorDialog()
        {
            try
            {
                InitializeComponent();
                Loaded += OnLoaded;
                // Uses the system error icon converted to a WPF bitmap; an
                // InvalidOperationException here or in InitializeComponent is caught, leaving the
                // window without the remaining setup.
                IconImage.Source = Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Error.Handle,
                    Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
            }
            catch (System.InvalidOperationException)
            {
            }
        }

        public string GetSummary()
        {
            return summary;
        }

        public void SetSummary(string value)
        {
            summary = value;
        }

        public Exception GetException()
        {
            return exception;
        }

        public void SetException(Exception value)
        {
            exception = value;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            ResizeMode = ResizeMode.CanResizeWithGrip;

        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);

            // The fields must be set before the window loads, since the text is copied only once
            // here.
            SummaryBlock.Text = this.GetSummary();
            if (GetException() != null)
            {
                DetailsBox.Text = GetException().Message + ResourceStrings.GetString(1641164643);
                DetailsBox.Text += ResourceStrings.GetString(1641160360) + GetException().GetType()?.ToString() + ResourceStrings.GetString(1641164643);
                DetailsBox.Text += ResourceStrings.GetString(1641160321) + GetException().StackTrace;
                // Only the first level of InnerException is shown; deeper nested exceptions do not
                // appear in the details.
                if (GetException().InnerException != null)
                {
                    DetailsBox.Text += ResourceStrings.GetString(1641160348);
                    DetailsBox.Text += GetException().InnerException.Message + ResourceStrings.GetString(1641164643);
                    DetailsBox.Text += ResourceStrings.GetString(1641160360) + GetException().InnerException.GetType()?.ToString() + ResourceStrings.GetString(1641164643);
                    DetailsBox.Text += ResourceStrings.GetString(1641160321) + GetException().InnerException.StackTrace;
                }
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public static void ShowError(Exception exception, string title, string summary)
        {
            try
            {
                // Clears any application-wide cursor override so the pointer is usable inside the
                // modal dialog.
                Mouse.OverrideCursor = null;
                ErrorDialog dialog = new ErrorDialog()
                {
                    Owner = null
                };

                // Null or empty title and summary fall back to resource strings, so the window
                // always has some text in both.
                dialog.Title = string.IsNullOrEmpty(title) ? ResourceStrings.GetString(1641160435) : title;
                dialog.SetSummary(string.IsNullOrEmpty(summary) ? ResourceStrings.GetString(1641160395) : summary);
                dialog.SetException(exception);

                dialog.ShowDialog();
            }
            catch (System.InvalidOperationException)
            {
            }
        }
    }
}
