namespace Morph.CSContracts
{
    /// <summary>
    /// The character that separates the integer and fraction parts of numbers in a text file.
    /// </summary>
    internal enum DecimalSeparator
    {
        Dot,
        Comma
    }
}
