using System.Windows;
using System.Windows.Media;

namespace App.Controls
{
    /// <summary>
    /// A place to drop something on, with a text that says what a drop does; its border shows
    /// while something is dragged over it.
    /// </summary>
    internal sealed class DropTargetPanel : LabeledImageControl
    {
        public DropTargetPanel()
        {
            border.BorderBrush = SystemColors.HighlightBrush;
        }

        public void SetText(string text)
        {
            Text = text;
        }

        public void SetShowBorder(bool show)
        {
            border.BorderThickness = new Thickness(show ? 1 : 0);
        }
    }
}
