/*
 * Draws a translucent overlay over another element: a filled rectangle, optionally outlined with a
 * dashed pen, and a label centred on it with an optional image to its left. The colours and the
 * text brush come from resources looked up at render time. The active flag picks both the fill
 * colour and its opacity. SetIsActive asks the adorner layer to redraw only when the flag actually
 * changes.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Morph.CSContracts.Util;

internal sealed class HighlightAdorner : Adorner
{
    private double mNormalOpacity = 0.8;
    private double mHoverOpacity = 0.85;
    private bool mIsDashed = false;
    private ImageSource mImageSource;
    private string mLabelText;
    private bool mIsActive;

    public HighlightAdorner(UIElement adornedElement)
        : base(adornedElement)
    {
        // The overlay ignores hit testing, so mouse input reaches the adorned element beneath it.
        IsHitTestVisible = false;

        // defaults
        SetIsDashed(true);
    }

    public HighlightAdorner(UIElement adornedElement, ImageSource imageSource, string labelText, bool isActive = true)
        : this(adornedElement)
    {
        mImageSource = imageSource;
        mLabelText = labelText;
        mIsActive = isActive;
    }

    public double GetNormalOpacity()
    {
        return mNormalOpacity;
    }
    public void SetNormalOpacity(double value)
    {
        mNormalOpacity = value;
    }

    public double GetHoverOpacity()
    {
        return mHoverOpacity;
    }
    public void SetHoverOpacity(double value)
    {
        mHoverOpacity = value;
    }

    public bool GetIsDashed()
    {
        return mIsDashed;
    }
    public void SetIsDashed(bool value)
    {
        mIsDashed = value;
    }

    #region On Events

    protected override void OnRender(DrawingContext drawingContext)
    {
        Rect adornedElementRect = new Rect(AdornedElement.RenderSize);
        // Shrinking by half a unit on each side keeps the 1-unit stroke, which is centred on the
        // edge, within the element's size.
        adornedElementRect.Inflate(-0.5, -0.5);

        Pen squareDashPen = null;
        if (GetIsDashed())
        {
            squareDashPen = new Pen((Brush)FindResource("missingBackgroundBrush"), 1);
            squareDashPen.DashCap = PenLineCap.Square;
            // WPF dash lengths are multiples of the pen thickness, so this gives 3-unit dashes
            // with 3-unit gaps.
            squareDashPen.DashStyle = new DashStyle(new DoubleCollection() { 3, 3 }, 0);
            squareDashPen.Freeze();
        }

        Brush missingBrush = new SolidColorBrush((Color)FindResource(GetIsActive() ? "missingBackgroundColor" : "noMissingBackgroundColor"));
        // Active overlays use the normal opacity (0.8 by default), and inactive ones use the hover
        // opacity (0.85).
        missingBrush.Opacity = GetIsActive() ? GetNormalOpacity() : GetHoverOpacity();
        missingBrush.Freeze();

        drawingContext.DrawRectangle(missingBrush, squareDashPen, adornedElementRect);

        // show display text for container
        FormattedText formattedText = WpfUtil.FormatText(mLabelText, "Segoe UI", 14, false, (Brush)FindResource("enabledTextForeground"));
        double textXLocation;
        if (mImageSource != null)
        {
            // The image and text are centred as one block with a 10-unit gap. For a rectangle 200
            // wide, an image 16 wide and text 60 wide, the block is 86 wide, so the image starts
            // at 57 and the text at 83.
            double imageAndTextWidth = mImageSource.Width + formattedText.Width + 10;
            int drawImageXLocationWhenHasImage = (int)((adornedElementRect.Width - imageAndTextWidth) / 2);
            int drawImageYLocationWhenHasImage = (int)((adornedElementRect.Height - mImageSource.Height) / 2);
            drawingContext.DrawImage(mImageSource, new Rect(drawImageXLocationWhenHasImage, drawImageYLocationWhenHasImage, mImageSource.Width, mImageSource.Height));
            textXLocation = drawImageXLocationWhenHasImage + mImageSource.Width + 10;
        }
        else
        {
            textXLocation = (int)((adornedElementRect.Width - formattedText.Width) / 2);
        }
        double textYLocation = (adornedElementRect.Height - formattedText.Height) / 2;
        drawingContext.DrawText(formattedText, new Point(textXLocation, textYLocation));
    }

    public bool GetIsActive()
    {
        return mIsActive;
    }
    public void SetIsActive(bool value)
    {
        // Skips the redraw when the value is unchanged; Update makes the layer re-render its
        // adorners.
        if (mIsActive != value)
        {
            mIsActive = value;
            AdornerLayer.GetAdornerLayer(AdornedElement).Update();
        }
    }

    #endregion On Events
}
