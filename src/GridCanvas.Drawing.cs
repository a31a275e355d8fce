using System.Windows;
using System.Windows.Media;
using Morph.CSContracts.Util;

/// <summary>
/// The images and shapes the grid draws, and the measuring of text widths.
/// </summary>
internal sealed partial class GridCanvas
{
    /// <summary>
    /// The arrow of the button a header shows while the mouse is over it.
    /// </summary>
    private static ImageSource CreateHoverImage()
    {
        DrawingImage image = new DrawingImage(new GeometryDrawing(Brushes.DimGray, null, Geometry.Parse("M 0,0 L 8,0 4,4 Z")));
        image.Freeze();
        return image;
    }

    /// <summary>
    /// The mark inside the toggle box of a row that has children.
    /// </summary>
    private static Geometry CreateExpandedToggleGeometry()
    {
        return new RectangleGeometry(new Rect(0, 0, 4, 4));
    }

    /// <summary>
    /// The toggle box at the start of a row.
    /// </summary>
    private static Geometry CreateTreeToggleGeometry()
    {
        return new RectangleGeometry(new Rect(0, 0, 10, 10));
    }

    private sealed partial class TextWidthProbe
    {
        /// <summary>
        /// Compares the width of the first index + 1 filler characters, in the font named by fontFamilyName,
        /// with the width given.
        /// </summary>
        public int Compare(int index, int width)
        {
            return WpfUtil.FormatText(fillerText.Substring(0, index + 1), fontFamilyName, fontSize, false, brush).Width.CompareTo(width);
        }
    }
}
