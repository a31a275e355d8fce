using System.Windows.Controls;
using System.Windows.Media;

/// <summary>
/// A panel that shows an image in a border.
/// </summary>
internal class ControlBase : ContentControl
{
    private readonly Image image = new Image() { Stretch = Stretch.None };

    public ControlBase()
    {
        ImageBorder = new Border() { Child = image };
        Content = ImageBorder;
    }

    /// <summary>
    /// The image shown.
    /// </summary>
    protected ImageSource DisplayedImage
    {
        get { return image.Source; }
        set { image.Source = value; }
    }

    /// <summary>
    /// The border around the image.
    /// </summary>
    protected Border ImageBorder { get; private set; }
}
