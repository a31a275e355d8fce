namespace Morph.FSContracts.Profiling.Views
{
    /// <summary>
    /// What a column card shows: its values and counts (Ready), a wait for new counts (Pending), no
    /// values for a column the dataset lacks (CalculatedField), or that its values could not be read.
    /// </summary>
    internal enum ViewState
    {
        Ready,
        Pending,
        CalculatedField,
        ExceptionOnGetFieldValues
    }
}
