/*
 * Shows a grid of buttons for character codes 0 through 127 and lets the user build a sequence of
 * up to eight of them, which is read and written as a hex string. Each grid button carries its
 * code in Tag, and clicking it appends a bordered tile to SelectionPanel whose Tag holds the char.
 * GetHexString reads those tiles back in order, and LoadHexString rebuilds them from a string.
 * PromptForHexString ties these together: it loads the incoming value, shows the dialog modally
 * and writes the result back only when the user confirms.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace App.Controls
{
    /// <summary>
    /// Interaction logic for CharPickerDialog.xaml
    /// </summary>
    internal sealed partial class CharPickerDialog : OwnedDialogWindow
    {
        public CharPickerDialog()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Sizing to content fixes the width to the eight-column grid, while the height stays
            // free so the resize grip only changes height.
            SizeToContent = SizeToContent.Width;
            ResizeMode = ResizeMode.CanResizeWithGrip;

            // The grid is built before UpdateButtons so the dialog opens with Backspace and OK
            // disabled while the selection is empty.
            this.FillCharGrid();
            UpdateButtons();

            return;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);

            // Pinning both limits to the measured width stops horizontal resizing.
            MinWidth = ActualWidth;
            MaxWidth = MinWidth;
        }

        /// <summary>
        /// Builds the shared face used by both grid buttons and selection tiles: the glyph on top,
        /// a one-pixel rule, and the hex code below.
        /// </summary>
        private StackPanel CreateCharPanel(char value)
        {
            StackPanel panel = new StackPanel()
            {
                Orientation = Orientation.Vertical,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
            };
            TextBlock charBlock = new TextBlock()
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                Text = value < ' ' ? ResourceStrings.GetString(1641167496) : value.ToString(),
                FontSize = 14,
                Margin = new Thickness(3),
            };
            panel.Children.Add(charBlock);
            Rectangle separator = new Rectangle()
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Fill = Brushes.LightGray,
                Height = 1,
                Margin = new Thickness(0),
            };
            panel.Children.Add(separator);
            TextBlock hexBlock = new TextBlock()
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                Text = TextSeparator.CharToHexString(value),
                FontSize = 10,
                Margin = new Thickness(3),
            };
            panel.Children.Add(hexBlock);
            return panel;
        }

        private void FillCharGrid()
        {
            int column = 0, row = 0;

            // Lays out 128 buttons in rows of eight, giving 16 rows; for example code 9 lands at
            // column 1, row 1 because column wraps to 0 after code 7.
            for (int code = 0; code <= 127; code++)
            {
                StackPanel panel = this.CreateCharPanel((char)code);
                System.Windows.Controls.Button button = new System.Windows.Controls.Button()
                {
                    Content = panel,
                    Template = (ControlTemplate)this.FindResource(ResourceStrings.GetString(1641161754)),
                    Margin = new System.Windows.Thickness(5),
                    VerticalContentAlignment = VerticalAlignment.Stretch,
                    HorizontalContentAlignment = HorizontalAlignment.Stretch,
                    Width = 40,
                    Height = 50,
                    Tag = code,
                };
                button.Click += CharButton_Click;
                WpfUtil.AddToGrid(button, CharGrid, column, row, 1, 1);

                if (++column > 7)
                {
                    column = 0;
                    row++;
                }
            }

            return;
        }

        private void CharButton_Click(object sender, RoutedEventArgs e)
        {
            int code = (int)((System.Windows.Controls.Button)sender).Tag;
            AddSelectedChar((char)code);
            UpdateButtons();

            return;
        }

        private void BackspaceButton_Click(object sender, RoutedEventArgs e)
        {
            // Removes only the most recently added tile; with an empty selection the click does
            // nothing.
            if (SelectionPanel.Children.Count > 0)
            {
                SelectionPanel.Children.RemoveAt(SelectionPanel.Children.Count - 1);
                UpdateButtons();
            }
        }

        private void UpdateButtons()
        {
            // OK is enabled exactly when Backspace is, so an empty sequence can never be
            // confirmed.
            BackspaceButton.IsEnabled = SelectionPanel.Children.Count > 0;
            OkButton.IsEnabled = BackspaceButton.IsEnabled;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void AddSelectedChar(char value)
        {
            StackPanel panel = this.CreateCharPanel(value);
            Border border = new Border
            {
                CornerRadius = new CornerRadius(2),
                BorderThickness = new Thickness(1),
                BorderBrush = Brushes.LightGray,
                Margin = new Thickness(5),
                Width = 40,
                Height = 50,
            };
            border.Child = panel;
            // Caps the selection at eight tiles: once eight are shown, the eighth is dropped
            // before the new char is appended, so further picks keep replacing the last position.
            if (SelectionPanel.Children.Count == 8)
            {
                SelectionPanel.Children.RemoveAt(7);
            }
            border.Tag = value;
            SelectionPanel.Children.Add(border);
        }

        public string GetHexString()
        {
            // Tiles are read in panel order, which is the order they were added, and each Tag is
            // unboxed as the char set in AddSelectedChar.
            List<Border> borders = SelectionPanel.Children.OfType<Border>().ToList();
            char[] chars = new char[borders.Count];
            for (int index = 0; index <= borders.Count - 1; index++)
            {
                chars[index] = (char)borders[index].Tag;
            }
            return TextSeparator.CharsToHexString(chars);
        }

        public void LoadHexString(string value)
        {
            // The old selection is cleared first, so if the conversion throws or returns null the
            // dialog opens with nothing selected and OK disabled.
            SelectionPanel.Children.Clear();
            try
            {
                char[] chars = TextSeparator.HexStringToChars(value);

                if (chars != null)
                {
                    foreach (char c in chars)
                    {
                        // Going through AddSelectedChar applies the eight-tile cap to loaded
                        // strings too.
                        AddSelectedChar(c);
                    }
                }
            }
            catch
            {
            }
            finally
            {
                UpdateButtons();
            }
        }

        /// <summary>
        /// The ref value is overwritten only when the dialog returns true from OK; cancelling
        /// leaves the caller's string unchanged.
        /// </summary>
        public static bool PromptForHexString(ref string value)
        {
            CharPickerDialog dialog = new CharPickerDialog();

            dialog.LoadHexString(value);

            bool result = dialog.ShowDialog().Value;
            if (result)
            {
                value = dialog.GetHexString();
            }

            return result;
        }
    }
}
