namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// The encoding of a text file; CodePage uses the code page number of TextEncoding.
    /// </summary>
    internal enum TextEncodingType
    {
        UTF8,
        Unicode,
        BigEndianUnicode,
        UTF32,
        ASCII,
        CodePage
    }
}
