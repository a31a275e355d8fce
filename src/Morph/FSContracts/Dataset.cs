using System;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    /// <summary>
    /// A table of cells: what the grid shows and the profiling counts.
    /// </summary>
    internal interface IDataset
    {
        IField[] Fields { get; }

        /// <summary>
        /// The number of rows.
        /// </summary>
        int Length { get; }

        /// <summary>
        /// The number of columns.
        /// </summary>
        int Width { get; }

        Cell this[int column, int row] { get; }
    }

    /// <summary>
    /// A dataset read from delimited text: one field per column, every column of the same length.
    /// </summary>
    internal sealed class Dataset : IDataset
    {
        public Dataset(Field[] fields)
        {
            Fields = fields;
        }

        public Field[] Fields { get; private set; }

        IField[] IDataset.Fields
        {
            get { return Fields; }
        }

        public int Length
        {
            get { return Fields.Length == 0 ? 0 : Fields[0].Column.Length; }
        }

        public int Width
        {
            get { return Fields.Length; }
        }

        public Cell this[int column, int row]
        {
            get { return Fields[column].Column[row]; }
        }

        public FSharpOption<Field> FindField(string name)
        {
            FSharpOption<int> index = FindFieldIndex(name);
            return index == null ? FSharpOption<Field>.None : FSharpOption<Field>.Some(Fields[index.Value]);
        }

        public FSharpOption<int> FindFieldIndex(string name)
        {
            int index = Array.FindIndex(Fields, field => field.Name == name);
            return index < 0 ? FSharpOption<int>.None : FSharpOption<int>.Some(index);
        }
    }
}
