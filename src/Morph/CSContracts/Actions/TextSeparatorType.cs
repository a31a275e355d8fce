using System.ComponentModel;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// The separator between the values of a line. 次数 stands for no separator characters (each
    /// line is one value); Custom uses the characters of TextSeparator.CustomSeparator.
    /// </summary>
    internal enum TextSeparatorType
    {
        Comma,
        Semicolon,
        Tab,
        Space,
        Pipe,
        [Description("None (each line is one value)")]
        次数,
        Custom
    }
}
