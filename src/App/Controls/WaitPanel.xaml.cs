/*
 * Shows an optional message whose text block visibility is passed to WpfUtil.SetVisibility from
 * whether the text is non-empty, rechecked on each Text set. The constructor sets empty text as
 * the starting state.
 */
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using System.Windows;
using System.Windows.Markup;

namespace App.Controls
{
    internal sealed partial class WaitPanel : UserControl
    {
        public WaitPanel()
        {
            InitializeComponent();
            Text = string.Empty;
        }

        public string Text
        {
            get
            {
                return textBlock.Text;
            }
            set
            {
                textBlock.Text = value;
                WpfUtil.SetVisibility(!string.IsNullOrEmpty(textBlock.Text), textBlock);
            }
        }
    }
}
