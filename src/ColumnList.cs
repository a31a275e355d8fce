using System.Collections.ObjectModel;

/// <summary>
/// Represents a collection of column definitions.
/// </summary>
internal sealed class ColumnList : Collection<ColumnDefinition>
{
    #region Public Methods

    /// <summary>
    /// Adds a new column definition to the collection.
    /// </summary>
    public void AddColumn(string header, string bindingPath, int width)
    {
        // Convenience wrapper so callers need not construct the definition themselves.
        Add(new ColumnDefinition(header, bindingPath, width));
    }

    #endregion
}
