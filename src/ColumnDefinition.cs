using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

/// <summary>
/// A column of a virtual list: its header, the property of the items it shows, its width,
/// alignment and sort order.
/// </summary>
internal sealed class ColumnDefinition
{
    private readonly string header;
    private readonly string bindingPath;
    private readonly TextAlignment alignment;
    private double width;
    private ListSortDirection? sortDirection;

    public ColumnDefinition(string header, string bindingPath, int width)
        : this(header, bindingPath, width, TextAlignment.Left)
    {
    }

    public ColumnDefinition(string header, string bindingPath, int width, TextAlignment alignment)
    {
        this.header = header;
        this.bindingPath = bindingPath;
        this.width = width;
        this.alignment = alignment;
    }

    public string GetHeader()
    {
        return header;
    }

    public string BindingPath()
    {
        return bindingPath;
    }

    public double GetWidth()
    {
        return width;
    }

    public void SetWidth(double value)
    {
        width = value;
    }

    public TextAlignment GetAlignment()
    {
        return alignment;
    }

    /// <summary>
    /// The brush of the column's text; none, so the list's own colours are used.
    /// </summary>
    public Brush GetForeground()
    {
        return null;
    }

    /// <summary>
    /// The order the list is sorted in by this column; null when it is not.
    /// </summary>
    public ListSortDirection? GetSortDirection()
    {
        return sortDirection;
    }

    public void SetSortDirection(ListSortDirection? value)
    {
        sortDirection = value;
    }
}
