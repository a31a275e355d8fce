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
            // The loading image is placed in a bordered, padded frame that uses the popup theme
            // brushes.
            this.ii1i1i1IIlll = ImageLoader.Load("_UILoadingDynamic");
            this.ame.Background = (Brush)this.FindResource("PopupContentBackground");
            this.ame.BorderBrush = (Brush)this.FindResource("PopupContentBorderBrush");
            this.ame.BorderThickness = new Thickness(1);
            this.ame.Padding = new Thickness(5);
        }
    }
}
