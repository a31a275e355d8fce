using Microsoft.FSharp.Core;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// Whether an F# option holds a value (None is null).
    /// </summary>
    internal static class OptionExt
    {
        public static bool IsSome<T>(FSharpOption<T> option)
        {
            return option != null;
        }

        public static bool IsNone<T>(FSharpOption<T> option)
        {
            return option == null;
        }
    }
}
