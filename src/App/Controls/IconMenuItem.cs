/*
 * Wraps an ImageSource in an Image control sized to that source and uses it as the menu item's
 * icon, dimming the icon while the item is disabled. Header text is set either as given or after
 * WpfUtil.RemoveMnemonic.
 */
using Morph.CSContracts.Util;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace App.Controls
{
    internal sealed class IconMenuItem : MenuItem
    {
        public IconMenuItem()
        {
            // Keeps the icon's opacity in step with every later change of IsEnabled.
            base.IsEnabledChanged += new DependencyPropertyChangedEventHandler(this.OnIsEnabledChanged);
        }

        public ImageSource IconImageSource
        {
            get
            {
                if (base.Icon == null)
                {
                    return null;
                }
                // Reads the source back through the Image control that the setter created.
                return ((Image)base.Icon).Source;
            }
            set
            {
                if (value != null)
                {
                    base.Icon = new System.Windows.Controls.Image()
                    {
                        Source = value,
                        Width = value.Width,
                        Height = value.Height
                    };
                    return;
                }
                base.Icon = null;
            }
        }

        /// <summary>
        /// Sets opacity to 1 when enabled and 0.3 when disabled.
        /// </summary>
        private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (base.Icon != null)
            {
                ((System.Windows.Controls.Image)base.Icon).Opacity = this.IsEnabled ? 1 : 0.3;
            }
        }

        public void SetHeaderText(string text, bool keepMnemonic)
        {
            if (!keepMnemonic)
            {
                base.Header = WpfUtil.RemoveMnemonic(text);
                return;
            }
            base.Header = text;
        }
    }
}
