namespace Morph.FSContracts.Profiling.Views
{
    /// <summary>
    /// What the lines of a field view are sorted by: the value, or how often it occurs.
    /// </summary>
    internal sealed class SortField
    {
        private SortField()
        {
        }

        public static SortField Value { get; } = new SortField();

        public static SortField Count { get; } = new SortField();
    }

    internal sealed class SortOrder
    {
        private SortOrder()
        {
        }

        public static SortOrder Asc { get; } = new SortOrder();

        public static SortOrder Desc { get; } = new SortOrder();
    }

    internal sealed class SortSetting
    {
        public SortSetting(SortField field, SortOrder order)
        {
            Field = field;
            Order = order;
        }

        public SortField Field { get; private set; }

        public SortOrder Order { get; private set; }
    }
}
