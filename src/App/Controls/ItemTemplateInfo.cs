namespace App.Controls
{
    /// <summary>
    /// How a virtual list selects a row: by a click, or as the mouse moves over it.
    /// </summary>
    internal enum ItemTemplateInfo
    {
        ClickSelect,
        HoverSelect
    }
}
