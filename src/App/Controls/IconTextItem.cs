using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Wpf = Morph.CSContracts.Util.WpfUtil;

namespace App.Controls
{
  /// <summary>
  /// IconTextItem shows an icon beside a text, laid out horizontally or vertically.
  /// </summary>
  internal sealed class IconTextItem : BaseButton
  {
    /// <summary>
    /// The icon image. It is re-parented into the grid on every layout rebuild.
    /// </summary>
    private Image _icon;
    private TextBlock _textBlock;
    private Grid _grid;
    /// <summary>
    /// This holds the TextMargin value.
    /// </summary>
    private int _textMargin;
    /// <summary>
    /// This holds the IconMargin value.
    /// </summary>
    private int _iconMargin;
    /// <summary>
    /// When true, the icon goes after the text, in the column or row that follows it.
    /// </summary>
    private bool _iconAfterText;
    private Orientation _orientation;

    /// <summary>
    /// Creates a new instance of IconTextItem.
    /// </summary>
    public IconTextItem()
    {
      this.HorizontalContentAlignment = HorizontalAlignment.Stretch;
      this.VerticalContentAlignment = VerticalAlignment.Stretch;

      _grid = new Grid();

      // The icon defaults to a 16 by 16 box, and Fill stretches the source to whatever IconWidth
      // and IconHeight set.
      _icon = ControlFactory.CreateImage(null, 16, 16, null, HorizontalAlignment.Left, VerticalAlignment.Center, null);
      _icon.Stretch = Stretch.Fill;
      _textBlock = ControlFactory.CreateTextBlock(string.Empty, null, HorizontalAlignment.Stretch, VerticalAlignment.Center,
        true, true, false, null);
      // This applies a 5-unit margin on the left and right of the text, independent of
      // orientation.
      TextMargin = 5;

      this.Content = _grid;
      this.Template = (ControlTemplate)this.FindResource("LayoutStatusLabel");
      this.FocusVisualStyle = (Style)this.FindResource("VirtualGridLabelFocus");

      //enabled is initially true
      this.IsEnabledChanged += new DependencyPropertyChangedEventHandler(OnEnabledChanged);

      // Setting Orientation runs ResetLayout, which is what first places the icon and text into
      // the grid. Until then the grid is empty.
      Orientation = Orientation.Horizontal;
    }

    private void OnEnabledChanged(Object sender, DependencyPropertyChangedEventArgs e)
    {
      // A disabled item dims its icon to 30% opacity and switches the text brush. Both brushes
      // must resolve through FindResource.
      _icon.Opacity = this.IsEnabled ? 1 : 0.3;
      _textBlock.Foreground = this.IsEnabled ?
        (Brush)this.FindResource("SelectedFore") :
        (Brush)this.FindResource("WhiteAlpha");
    }

    /// <summary>
    /// Gets or sets the image that is displayed on the IconTextItem.
    /// </summary>
    public ImageSource Icon
    {
      get { return _icon.Source; }
      set { _icon.Source = value; }
    }

    /// <summary>
    /// Gets or sets the width of the displayed image.
    /// </summary>
    public double IconWidth
    {
      get { return _icon.Width; }
      set { _icon.Width = value; }
    }

    /// <summary>
    /// Gets or sets the height of the displayed image.
    /// </summary>
    public double IconHeight
    {
      get { return _icon.Height; }
      set { _icon.Height = value; }
    }

    /// <summary>
    /// Gets or sets the text that is displayed on the IconTextItem.
    /// </summary>
    public string Text
    {
      get { return _textBlock.Text; }
      set { _textBlock.Text = value; }
    }

    /// <summary>
    /// Gets or sets the margin in front of the icon, whose direction depends on the orientation of the
    /// IconTextItem.
    /// </summary>
    public int IconMargin
    {
      get { return _iconMargin; }
      set
      {
        _iconMargin = value;

        if (_orientation == Orientation.Horizontal)
        {
          // The margin is applied only when this property is set. A later orientation change does
          // not reapply it, and the vertical layout overwrites the icon margin with 2.
          _icon.Margin = new Thickness(_iconMargin, 0, 0, 0);
        }
        else
        {
          _icon.Margin = new Thickness(0, _iconMargin, 0, 0);
        }
      }
    }

    /// <summary>
    /// Gets or sets the left and right margin of the text.
    /// </summary>
    public int TextMargin
    {
      get { return _textMargin; }
      set
      {
        _textMargin = value;
        _textBlock.Margin = new Thickness(_textMargin, 0, _textMargin, 0);
      }
    }

    /// <summary>
    /// Gets or sets the orientation that this IconTextItem shows.
    /// </summary>
    public Orientation Orientation
    {
      get { return _orientation; }
      set
      {
        _orientation = value;
        // Any orientation change rebuilds the whole grid.
        ResetLayout();
      }
    }

    /// <summary>
    /// Gets a value indicating whether this IconTextItem displays the icon after the text.
    /// </summary>
    public bool GetIconAfterText()
    {
      return _iconAfterText;
    }

    /// <summary>
    /// Sets a value indicating whether this IconTextItem displays the icon after the text.
    /// </summary>
    public void SetIconAfterText(bool value)
    {
      _iconAfterText = value;
      ResetLayout();
    }

    /// <summary>
    /// Gets or sets the font size of the IconTextItem text.
    /// </summary>
    public new double FontSize
    {
      get { return _textBlock.FontSize; }
      set { _textBlock.FontSize = value; }
    }

    /// <summary>
    /// Resets the layout of this IconTextItem.
    /// </summary>
    private void ResetLayout()
    {
      // The children are removed before being re-added, because a WPF element can belong to only
      // one parent, and the same two elements are reused on every rebuild.
      _grid.ColumnDefinitions.Clear();
      _grid.RowDefinitions.Clear();
      _grid.Children.Clear();

      if (_orientation == Orientation.Horizontal)
      {
        _icon.HorizontalAlignment = HorizontalAlignment.Left;
        _icon.VerticalAlignment = VerticalAlignment.Center;
        _textBlock.TextAlignment = TextAlignment.Left;

        if (_iconAfterText)
        {
          // In this layout the text takes the star column and the icon sits in the auto-sized
          // column after it. The AddToGrid calls take the column index before the row index.
          Wpf.AddGridColumns(_grid, new GridLength(1.0, GridUnitType.Star), GridLength.Auto);

          Wpf.AddToGrid(_icon, _grid, 1, 0);
          Wpf.AddToGrid(_textBlock, _grid, 0, 0);
        }
        else
        {
          Wpf.AddGridColumns(_grid, GridLength.Auto, new GridLength(1.0, GridUnitType.Star));

          Wpf.AddToGrid(_icon, _grid, 0, 0);
          Wpf.AddToGrid(_textBlock, _grid, 1, 0);
        }
      }
      else
      {
        _icon.HorizontalAlignment = HorizontalAlignment.Center;
        _icon.VerticalAlignment = VerticalAlignment.Top;
        // The vertical layout always gives the icon a uniform margin of 2, replacing any earlier
        // IconMargin.
        _icon.Margin = new Thickness(2);
        _textBlock.TextAlignment = TextAlignment.Center;

        if (_iconAfterText)
        {
          // The star row gives the text the remaining height, while the icon row sizes to the
          // image.
          Wpf.AddGridRows(_grid, new GridLength(1.0, GridUnitType.Star), GridLength.Auto);

          Wpf.AddToGrid(_icon, _grid, 0, 1);
          Wpf.AddToGrid(_textBlock, _grid, 0, 0);
        }
        else
        {
          Wpf.AddGridRows(_grid, GridLength.Auto, new GridLength(1.0, GridUnitType.Star));

          // With the icon first, it takes the auto row on top and the text fills the star row
          // below it.
          Wpf.AddToGrid(_icon, _grid, 0, 0);
          Wpf.AddToGrid(_textBlock, _grid, 0, 1);
        }
      }
    }
  }
}
