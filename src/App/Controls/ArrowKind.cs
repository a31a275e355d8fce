namespace App.Controls
{
    /// <summary>
    /// The arrow a column header shows beside its name, as for the sort order.
    /// </summary>
    internal enum ArrowKind
    {
        None,
        Up,
        Down
    }

    /// <summary>
    /// How a column is marked along its header.
    /// </summary>
    internal enum ColumnHighlightType
    {
        None,
        Solid,
        Dotted
    }
}
