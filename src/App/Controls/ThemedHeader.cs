/*
 * Shows an image loaded by key inside ControlBase's image border, styled with theme brushes, a
 * one-pixel border and five-pixel padding.
 */
namespace App.Controls
{
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Popup content that shows a loading image.
    /// </summary>
    internal sealed class ThemedHeader : ControlBase
    {
        /// <inheritdoc />
        public ThemedHeader()
        {
            this.DisplayedImage = ImageLoader.Load("_UILoadingDynamic");
            // FindResource throws if either brush key is missing, so construction fails without
            // these resources.
            this.ImageBorder.Background = (Brush)this.FindResource("PopupContentBackground");
            this.ImageBorder.BorderBrush = (Brush)this.FindResource("PopupContentBorderBrush");
            this.ImageBorder.BorderThickness = new Thickness(1);
            this.ImageBorder.Padding = new Thickness(5);
        }
    }
}
