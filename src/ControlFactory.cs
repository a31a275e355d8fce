/*
 * Builds small WPF controls with their common properties taken from the arguments, so a screen
 * gets a ready control in one call. In every method, a null nullable margin, padding or brush
 * leaves the control's own value, and a null handler attaches nothing. The class keeps no state,
 * and each call returns a new control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using App.Controls;
using Morph.Controls;

/// <summary>
/// Makes the small controls the screens are built of, set up in one call.
/// </summary>
internal static class ControlFactory
{
    /// <summary>
    /// trim cuts overflowing text with an ellipsis, and wrap breaks it onto new lines.
    /// </summary>
    public static TextBlock CreateTextBlock(string text, Thickness? margin, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment, bool bold, bool trim, bool wrap, Brush foreground)
    {
        TextBlock textBlock = new TextBlock()
        {
            Text = text,
            HorizontalAlignment = horizontalAlignment,
            VerticalAlignment = verticalAlignment,
            FontWeight = bold ? FontWeights.Bold : FontWeights.Normal,
            TextTrimming = trim ? TextTrimming.CharacterEllipsis : TextTrimming.None,
            TextWrapping = wrap ? TextWrapping.Wrap : TextWrapping.NoWrap
        };
        textBlock.Margin = margin ?? textBlock.Margin;
        // Foreground is left unset when none is given, so the value inherited from the parent
        // still applies.
        if (foreground != null)
        {
            textBlock.Foreground = foreground;
        }
        return textBlock;
    }

    public static Image CreateImage(ImageSource source, double width, double height, Thickness? margin, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment, string toolTip)
    {
        // A null toolTip leaves the image without a tooltip.
        Image image = new Image() { Source = source, Width = width, Height = height, HorizontalAlignment = horizontalAlignment, VerticalAlignment = verticalAlignment, ToolTip = toolTip };
        image.Margin = margin ?? image.Margin;
        return image;
    }

    /// <summary>
    /// Unlike the other methods, the margin here cannot be null and is always set.
    /// </summary>
    public static Button CreateButton(string text, double width, double height, Thickness margin, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment, RoutedEventHandler click)
    {
        Button button = new Button() { Content = text, Width = width, Height = height, Margin = margin, HorizontalAlignment = horizontalAlignment, VerticalAlignment = verticalAlignment };
        if (click != null)
        {
            button.Click += click;
        }
        return button;
    }

    public static ImageButton CreateImageButton(ImageSource image, string toolTip, double width, double height, double imageWidth, double imageHeight, Thickness margin, Thickness? padding, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment, string name, RoutedEventHandler click)
    {
        // A null name is stored as an empty string, the value Name has by default.
        ImageButton button = new ImageButton()
        {
            Image = image, ToolTip = toolTip, Width = width, Height = height, ImageWidth = imageWidth, ImageHeight = imageHeight,
            Margin = margin, HorizontalAlignment = horizontalAlignment, VerticalAlignment = verticalAlignment, Name = name ?? string.Empty
        };
        button.Padding = padding ?? button.Padding;
        if (click != null)
        {
            button.Click += click;
        }
        return button;
    }

    /// <summary>
    /// A radio button whose text is a TextBlock; the handler runs when it is checked.
    /// </summary>
    public static RadioButton CreateRadioButton(string text, Thickness margin, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment, RoutedEventHandler checkedHandler)
    {
        // The Checked event is raised when the button becomes checked, also when IsChecked is set
        // in code, but not when it is unchecked.
        RadioButton button = new RadioButton() { Content = new TextBlock() { Text = text }, Margin = margin, HorizontalAlignment = horizontalAlignment, VerticalAlignment = verticalAlignment };
        if (checkedHandler != null)
        {
            button.Checked += checkedHandler;
        }
        return button;
    }

    /// <summary>
    /// A null isChecked starts the box in the indeterminate state. The dragStarted handler is
    /// attached only when one is given.
    /// </summary>
    public static DragCheckBox CreateCheckBox(string text, string toolTip, Thickness margin, bool? isChecked, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment, RoutedEventHandler click, MouseEventHandler dragStarted)
    {
        DragCheckBox checkBox = new DragCheckBox() { Content = text, ToolTip = toolTip, Margin = margin, IsChecked = isChecked, HorizontalAlignment = horizontalAlignment, VerticalAlignment = verticalAlignment };
        if (click != null)
        {
            checkBox.Click += click;
        }
        if (dragStarted != null)
        {
            checkBox.AddDragStarted(dragStarted);
        }
        return checkBox;
    }

    public static IconMenuItem CreateMenuItem(string header, ImageSource icon, string toolTip, object tag, RoutedEventHandler click = null)
    {
        IconMenuItem item = new IconMenuItem() { IconImageSource = icon, ToolTip = toolTip, Tag = tag };
        item.SetHeaderText(header, true);
        if (click != null)
        {
            item.Click += click;
        }
        return item;
    }

    public static DragScrollViewer CreateScrollViewer(UIElement content, bool dragEnabled, Brush background = null, ScrollBarVisibility horizontal = ScrollBarVisibility.Auto, ScrollBarVisibility vertical = ScrollBarVisibility.Auto)
    {
        // CanContentScroll true scrolls by item when the content scrolls itself, and by pixels
        // otherwise.
        DragScrollViewer scrollViewer = new DragScrollViewer() { Content = content, CanContentScroll = true, HorizontalScrollBarVisibility = horizontal, VerticalScrollBarVisibility = vertical };
        scrollViewer.SetDragEnabled(dragEnabled);
        if (background != null)
        {
            scrollViewer.SetBackgroundBrush(background);
        }
        return scrollViewer;
    }

    /// <summary>
    /// A border around the child, with its background and border brush from the resources of
    /// these keys.
    /// </summary>
    public static Border CreateBorder(UIElement child, string backgroundKey, string borderBrushKey, Thickness? borderThickness, Thickness? padding, Thickness? margin, CornerRadius? cornerRadius)
    {
        // FindResource throws when a key is not found, and the cast throws when the resource is
        // not a Brush. Without values, the border is 1 thick and the padding, margin and corners
        // are 0.
        Border border = new Border()
        {
            Child = child,
            Background = (Brush)Application.Current.FindResource(backgroundKey),
            BorderBrush = (Brush)Application.Current.FindResource(borderBrushKey),
            BorderThickness = borderThickness ?? new Thickness(1),
            Padding = padding ?? new Thickness(0),
            Margin = margin ?? new Thickness(0),
            CornerRadius = cornerRadius ?? new CornerRadius(0)
        };
        return border;
    }
}
