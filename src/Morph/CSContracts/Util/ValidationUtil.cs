namespace Morph.CSContracts.Util
{
    internal static class ValidationUtil
    {
        /// <summary>
        /// A column name holds at least one character that is not white space.
        /// </summary>
        public static bool IsValidColumnName(string name)
        {
            return !string.IsNullOrWhiteSpace(name);
        }
    }
}
