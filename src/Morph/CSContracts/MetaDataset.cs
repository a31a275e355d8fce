namespace Morph.CSContracts
{
    /// <summary>
    /// The dataset an action gives.
    /// </summary>
    internal sealed class MetaDataset
    {
        public Morph.FSContracts.IDataset Dataset { get; set; }

        public static bool IsCalculated(MetaDataset metaDataset)
        {
            return metaDataset != null && metaDataset.Dataset != null;
        }
    }
}
