namespace Morph.CSViewer.Properties
{
    /// <summary>
    /// Texts of the column cards.
    /// </summary>
    internal static class Strings
    {
        public const string Of = " of ";
        public const string AppliedSelectionTooltipText = "Selected values applied: ";
        public const string FieldTotalCount = "Values: ";
    }
}
