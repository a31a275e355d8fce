using System.Xml.Linq;
using Morph.FSContracts;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Keeps the rows whose value in the column is one of the selected values.
    /// </summary>
    internal sealed class SelectionFilterAction : ActionBase
    {
        public SelectionFilterAction(string columnName, CellSet values)
        {
            ColumnName = columnName;
            Values = values;
        }

        public string ColumnName { get; private set; }

        public CellSet Values { get; private set; }

        public override XElement Save(string name)
        {
            return new XElement(name, new XAttribute("ColumnName", ColumnName), Values.Save());
        }
    }
}
