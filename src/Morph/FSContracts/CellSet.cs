using System.Collections.Generic;

namespace Morph.FSContracts
{
    /// <summary>
    /// A set of values, such as those selected in a column.
    /// </summary>
    internal sealed class CellSet : HashSet<Cell>
    {
        public CellSet()
        {
        }

        public CellSet(IEnumerable<Cell> cells)
            : base(cells)
        {
        }
    }
}
