/// <summary>
/// The keys of shared resources (in Themes/Resources.xaml) and the names of their template parts.
/// </summary>
internal static class C
{
    internal static class ImageButton
    {
        public const string dhResKey = "ImageButtonTemplate";
    }

    /// <summary>
    /// These strings must equal the style key and the part names given in the template, or the
    /// lookups find nothing.
    /// </summary>
    internal static class ListBox
    {
        public const string dhResKey = "CheckListBoxStyle";
        public const string ContentBorderName = "ContentBorder";
        public const string ItemTextBlockName = "ItemTextBlock";
        public const string ItemCheckBoxName = "ItemCheckBox";
        public const string ItemImageName = "ItemImage";
    }

    internal static class ListBoxItem
    {
        public const string dhResKeyDefaultStyle = "CheckListBoxItemStyle";
    }

    internal static class CommonRes
    {
        public const string ColorButtonBorder = "ButtonBorderBrush";
    }

    /// <summary>
    /// Keys are looked up by string at run time, so a misspelt one fails only then and not when
    /// compiling.
    /// </summary>
    internal static class ToggleButton
    {
        public const string dhResKeyCheckBoxColored = "ColoredCheckBoxTemplate";
    }
}
