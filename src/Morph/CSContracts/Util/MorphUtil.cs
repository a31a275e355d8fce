namespace Morph.CSContracts.Util
{
    internal static class MorphUtil
    {
        /// <summary>
        /// Whether reading the source table into the table would make a cycle. Actions read files,
        /// not tables, so only a table that reads itself does.
        /// </summary>
        public static bool IsTableCyclicallyDependent(Table table, Table sourceTable)
        {
            return table == sourceTable;
        }
    }
}
