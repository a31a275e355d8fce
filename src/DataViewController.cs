using System.Windows;
using System.Windows.Controls;

/// <summary>
/// A scrolling list of rows, each a label beside a heading and a text.
/// </summary>
internal sealed class DataViewController : ScrollViewer
{
    private readonly StackPanel rows = new StackPanel();
    private double itemWidth = double.NaN;
    private double itemHeight = double.NaN;

    public DataViewController()
    {
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        Content = rows;
    }

    /// <summary>
    /// The size of each row, from now on.
    /// </summary>
    public void SetItemSize(double width, double height)
    {
        itemWidth = width;
        itemHeight = height;
    }

    public void AddRow(UIElement label, string heading, string text)
    {
        StackPanel row = new StackPanel() { Orientation = Orientation.Horizontal, Width = itemWidth, Height = itemHeight };
        row.Children.Add(label);
        row.Children.Add(new TextBlock() { Text = heading, FontWeight = FontWeights.Bold, Margin = new Thickness(10, 0, 0, 0) });
        row.Children.Add(new TextBlock() { Text = text, Margin = new Thickness(10, 0, 0, 0) });
        rows.Children.Add(row);
    }
}
