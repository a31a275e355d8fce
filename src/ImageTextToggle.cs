/*
 * A toggle button that shows an icon beside or above a text block, with separate images for the
 * checked, unchecked and hover states and separate text brushes for checked and unchecked. The
 * check and uncheck handlers swap the icon and brush to match. Mouse enter shows the hover image,
 * and mouse leave restores the image for the current state. The enabled-state handler dims the
 * icon and overrides the text brush with resource brushes. The icon and text are hidden when they
 * have nothing to show, and drag handling comes from the base class.
 */
using Morph.CSContracts.Util;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

internal sealed class ImageTextToggle : DraggableToggleButton
{
    private Image icon;
    private TextBlock textBlock;
    private StackPanel stackPanel;
    private ImageSource uncheckedImageSource;
    private ImageSource checkedImageSource;
    private ImageSource hoverImageSource;
    private Brush uncheckedTextForeground = Brushes.Black;
    private Brush checkedTextForeground = Brushes.Black;

    public ImageTextToggle()
    {
        // Stretching the content lets the stack panel fill the whole button.
        HorizontalContentAlignment = HorizontalAlignment.Stretch;
        VerticalContentAlignment = VerticalAlignment.Stretch;

        stackPanel = new StackPanel() { Orientation = Orientation.Horizontal };

        icon = new Image() { Stretch = Stretch.Fill, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center };
        textBlock = ControlFactory.CreateTextBlock(string.Empty, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, true, true, false, null);

        stackPanel.Children.Add(icon);
        stackPanel.Children.Add(textBlock);
        Content = stackPanel;

        // FindResource throws when a key is not found; the "as" cast yields null only when the
        // resource has another type.
        Template = FindResource("noChromeButton") as ControlTemplate;
        FocusVisualStyle = FindResource("noFocusVisualStyle") as Style;

        // initial state
        SetText(string.Empty);
        // The handler runs only on later changes, so the icon opacity and text brush keep their
        // starting values until IsEnabled first changes.
        IsEnabledChanged += ApplyIsEnabled;
    }

    #region On Events

    protected override void OnChecked(RoutedEventArgs e)
    {
        // A null checked image leaves the current icon in place, which may still be the hover
        // image.
        if (checkedImageSource != null)
        {
            icon.Source = checkedImageSource;
        }
        textBlock.Foreground = checkedTextForeground;
        base.OnChecked(e);
    }

    protected override void OnUnchecked(RoutedEventArgs e)
    {
        if (uncheckedImageSource != null)
        {
            icon.Source = uncheckedImageSource;
        }
        textBlock.Foreground = uncheckedTextForeground;
        base.OnUnchecked(e);
    }

    protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
    {
        if (hoverImageSource != null)
        {
            icon.Source = hoverImageSource;
        }
        base.OnMouseEnter(e);
    }

    protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
    {
        // IsChecked.Value needs a non-null state, here and in each setter below that reads it.
        // Each branch falls back to the other state's image so an icon remains when only one image
        // is set; if neither is set, the icon is cleared.
        if (IsChecked.Value)
        {
            icon.Source = checkedImageSource ?? uncheckedImageSource;
        }
        else
        {
            icon.Source = uncheckedImageSource ?? checkedImageSource;
        }

        base.OnMouseLeave(e);
    }

    private void ApplyIsEnabled(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Disabled icons show at 30% opacity. The brush set here replaces the checked or unchecked
        // brush until the next check change.
        icon.Opacity = IsEnabled ? 1d : 0.3;
        textBlock.Foreground = IsEnabled ? (Brush)FindResource("enabledTextForeground") : (Brush)FindResource("disabledTextForeground");
    }

    #endregion On Events

    #region Public Methods

    public double GetImageWidth()
    {
        return icon.Width;
    }

    public void SetImageWidth(double width)
    {
        icon.Width = width;
    }

    public double GetImageHeight()
    {
        return icon.Height;
    }

    public void SetImageHeight(double height)
    {
        icon.Height = height;
    }

    public string GetText()
    {
        return textBlock.Text;
    }

    public void SetText(string text)
    {
        textBlock.Text = text;
        // Null or empty text hides the text block, so an icon-only button takes no space for text.
        WpfUtil.SetVisibility(!string.IsNullOrEmpty(textBlock.Text), textBlock);
    }

    public Orientation GetOrientation()
    {
        return stackPanel.Orientation;
    }
    public void SetOrientation(Orientation value)
    {
        stackPanel.Orientation = value;

        // Horizontal layout puts the icon at the left. Vertical layout centres the icon above
        // centred text and adds a 2-unit icon margin.
        if (value == Orientation.Horizontal)
        {
            icon.HorizontalAlignment = HorizontalAlignment.Left;
            icon.VerticalAlignment = VerticalAlignment.Center;
            textBlock.TextAlignment = TextAlignment.Left;
        }
        else
        {
            icon.HorizontalAlignment = HorizontalAlignment.Center;
            icon.VerticalAlignment = VerticalAlignment.Top;
            icon.Margin = new Thickness(2);
            textBlock.TextAlignment = TextAlignment.Center;
        }
    }

    public double GetFontSize()
    {
        return textBlock.FontSize;
    }
    public void SetFontSize(double value)
    {
        textBlock.FontSize = value;
    }

    public ImageSource GetCheckedImage()
    {
        return checkedImageSource;
    }
    public void SetCheckedImage(ImageSource value)
    {
        checkedImageSource = value;
        // determines what to show initially
        if (IsChecked.Value)
        {
            icon.Source = checkedImageSource;
        }

        // The icon stays visible while any of the three images is set, even if the one for the
        // current state is null.
        WpfUtil.SetVisibility(HasAnyImageSource(), icon);
    }

    public ImageSource GetUncheckedImage()
    {
        return uncheckedImageSource;
    }
    public void SetUncheckedImage(ImageSource value)
    {
        uncheckedImageSource = value;
        // determines what to show initially
        if (!IsChecked.Value)
        {
            icon.Source = uncheckedImageSource;
        }

        WpfUtil.SetVisibility(HasAnyImageSource(), icon);
    }

    public ImageSource GetHoverImage()
    {
        return hoverImageSource;
    }
    public void SetHoverImage(ImageSource value)
    {
        // A new hover image appears only on the next mouse enter.
        hoverImageSource = value;

        WpfUtil.SetVisibility(HasAnyImageSource(), icon);
    }

    public Brush GetCheckedForeground()
    {
        return checkedTextForeground;
    }
    public void SetCheckedForeground(Brush value)
    {
        checkedTextForeground = value;
        // Applies at once only when the current state matches; OnChecked applies it later.
        if (IsChecked.Value && textBlock != null)
        {
            textBlock.Foreground = checkedTextForeground;
        }
    }

    public Brush GetUncheckedForeground()
    {
        return uncheckedTextForeground;
    }
    public void SetUncheckedForeground(Brush value)
    {
        uncheckedTextForeground = value;
        // Applies at once only in the unchecked state; otherwise OnUnchecked applies it later.
        if (!IsChecked.Value && textBlock != null)
        {
            textBlock.Foreground = uncheckedTextForeground;
        }
    }

    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// Each image setter uses this to decide whether the icon is visible.
    /// </summary>
    private bool HasAnyImageSource()
    {
        return checkedImageSource != null || uncheckedImageSource != null || hoverImageSource != null;
    }

    #endregion Private Methods
}
