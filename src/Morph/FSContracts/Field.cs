using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    /// <summary>
    /// A column as the grid sees it: its name and how it is shown.
    /// </summary>
    internal interface IField
    {
        string Name { get; }

        MetaColumn MetaColumn { get; }
    }

    /// <summary>
    /// A column of a dataset with its cells.
    /// </summary>
    internal sealed class Field : IField
    {
        public Field(string name, MetaColumn metaColumn, Column column)
        {
            Name = name;
            MetaColumn = metaColumn;
            Column = column;
        }

        public string Name { get; private set; }

        public MetaColumn MetaColumn { get; private set; }

        public Column Column { get; private set; }
    }

    /// <summary>
    /// The cells of one column, top to bottom.
    /// </summary>
    internal sealed class Column
    {
        private readonly Cell[] cells;

        public Column(Cell[] cells)
        {
            this.cells = cells;
        }

        public int Length
        {
            get { return cells.Length; }
        }

        public Cell this[int row]
        {
            get { return cells[row]; }
        }

        /// <summary>
        /// The column's figures, once FullTableProfileCalculator has worked them out.
        /// </summary>
        public FSharpOption<ColumnProfile> Profile { get; set; }
    }

    /// <summary>
    /// How a column is shown: its format and its width, in characters.
    /// </summary>
    internal sealed class MetaColumn
    {
        public ColumnFormat Format { get; private set; } = new ColumnFormat();

        public int Width { get; set; }
    }

    /// <summary>
    /// The display format of a column. There is one: cells show their text as read.
    /// </summary>
    internal sealed class ColumnFormat
    {
    }
}
