/*
 * A button whose content is a single stretched image taken from a resource template. The image
 * fades to 30 percent opacity while the button is disabled, and its source, margin and size are
 * exposed as properties.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Morph.Controls
{
    internal class ImageButton : BaseButton
    {
        private Image _image = new Image();


        public ImageButton()
        {
            // Fill stretches the image to its set width and height without keeping the aspect
            // ratio.
            _image.Stretch = Stretch.Fill;
            ImageMargin = 3;
            Content = _image;

            Template = (ControlTemplate)FindResource(C.ImageButton.dhResKey);
            IsEnabledChanged += imageButton_IsEnabledChanged;
        }


        private void imageButton_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _image.Opacity = IsEnabled ? 1 : 0.3;
        }


        #region Property

        public ImageSource Image
        {
            get { return _image.Source; }
            set { _image.Source = value; }
        }

        /// <summary>
        /// Write-only; the value becomes a uniform margin on all four sides.
        /// </summary>
        public double ImageMargin
        {
            set { _image.Margin = new Thickness(value); }
        }

        public double ImageWidth
        {
            get { return _image.Width; }
            set { _image.Width = value; }
        }

        public double ImageHeight
        {
            get { return _image.Height; }
            set { _image.Height = value; }
        }

        #endregion
    }
}
