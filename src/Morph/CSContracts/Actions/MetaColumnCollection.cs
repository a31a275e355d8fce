using System;
using System.Collections.Generic;
using Morph.FSContracts;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// The destination columns of an import, by name.
    /// </summary>
    internal sealed class MetaColumnCollection : Dictionary<string, MetaColumn>
    {
        /// <summary>
        /// The column of this name, made when there is none yet; Item2 tells whether it was made.
        /// </summary>
        public Tuple<MetaColumn, bool> RequestNew(string name)
        {
            MetaColumn column;
            if (TryGetValue(name, out column))
            {
                return Tuple.Create(column, false);
            }
            column = new MetaColumn();
            Add(name, column);
            return Tuple.Create(column, true);
        }
    }
}
