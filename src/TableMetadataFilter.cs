/*
 * Holds a name together with a table metadata selection and a selection mode. The constructor sets
 * all three, and the setters change them one at a time; the class has no behaviour beyond storing
 * them.
 */
using Morph.FSContracts.Profiling.Views;

internal sealed class TableMetadataFilter
{
    private string mName = string.Empty;
    private TableMetadataSelection mSelection;
    private TableMetadataSelectionMode mSelectionMode;

    /// <summary>
    /// The name field starts as an empty string, but the constructor overwrites it with whatever is
    /// passed, including null.
    /// </summary>
    public TableMetadataFilter(string name, TableMetadataSelection selection, TableMetadataSelectionMode selectionMode)
    {
        SetName(name);
        SetSelection(selection);
        SetSelectionMode(selectionMode);
    }

    public string GetName()
    {
        return mName;
    }
    public void SetName(string value)
    {
        mName = value;
    }

    public TableMetadataSelection GetSelection()
    {
        return mSelection;
    }
    public void SetSelection(TableMetadataSelection value)
    {
        mSelection = value;
    }

    public TableMetadataSelectionMode GetSelectionMode()
    {
        return mSelectionMode;
    }
    public void SetSelectionMode(TableMetadataSelectionMode value)
    {
        mSelectionMode = value;
    }
}
