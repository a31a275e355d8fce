namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// How values are laid out when a delimited text file is written.
    /// </summary>
    internal enum WrapTextMode
    {
        Normal,
        FixedWidth
    }
}
