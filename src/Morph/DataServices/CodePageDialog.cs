/*
 * A small dialog asks for a code page number, with a box, OK and Cancel. OK checks the number by
 * building a TextEncoding for it. Only when that succeeds does DialogResult become true; otherwise
 * an error is shown and the dialog stays open. Show then reads the box once more, which is sure to
 * parse because OK accepted that same text.
 */
using System.Windows;
using System.Windows.Controls;
using App.Controls;

namespace Morph.DataServices
{
    /// <summary>
    /// Asks for the number of a code page (1252, 850, 65001 ...) that the system knows.
    /// </summary>
    internal sealed class CodePageDialog : OwnedDialogWindow
    {
        private readonly TextBox numberBox = new TextBox() { Width = 80, Margin = new Thickness(5) };

        private CodePageDialog(int codePage)
        {
            Title = "Code page";
            // Starting from the current code page means a cancelled dialog leaves the caller's
            // value as it was.
            numberBox.Text = codePage.ToString();
            Button okButton = new Button() { Content = "OK", IsDefault = true, MinWidth = 75, Margin = new Thickness(5) };
            okButton.Click += OnOkClick;
            StackPanel panel = new StackPanel() { Orientation = Orientation.Horizontal, Margin = new Thickness(5) };
            panel.Children.Add(numberBox);
            panel.Children.Add(okButton);
            // IsCancel makes Escape or a click close the dialog with a false result, with no
            // handler needed.
            panel.Children.Add(new Button() { Content = "Cancel", IsCancel = true, MinWidth = 75, Margin = new Thickness(5) });
            Content = panel;
        }

        /// <summary>
        /// Changes the code page only when one the system knows is confirmed.
        /// </summary>
        public static bool Show(ref int codePage)
        {
            CodePageDialog dialog = new CodePageDialog(codePage);
            // A null or false result both return false and leave codePage untouched.
            if (dialog.ShowDialog() != true)
            {
                return false;
            }
            // int.Parse cannot fail here: DialogResult is true only after TryParse accepted this
            // same text, and the box cannot change once the dialog has closed.
            codePage = int.Parse(dialog.numberBox.Text);
            return true;
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            int codePage;
            if (int.TryParse(numberBox.Text, out codePage) && IsKnown(codePage))
            {
                // Setting DialogResult closes the modal window and ends ShowDialog.
                DialogResult = true;
            }
            else
            {
                MessageDialogs.ShowError("The system does not know this code page.", this);
            }
        }

        private static bool IsKnown(int codePage)
        {
            try
            {
                // A code page counts as known when GetEncoding returns without throwing; the
                // encoding it builds is discarded.
                new Morph.CSContracts.Actions.TextEncoding() { EncodingType = Morph.CSContracts.Actions.TextEncodingType.CodePage, CodePage = codePage }.GetEncoding();
                return true;
            }
            catch (System.ArgumentException)
            {
                return false;
            }
            catch (System.NotSupportedException)
            {
                return false;
            }
        }
    }
}
