using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.FSContracts
{
    /// <summary>
    /// A set of values, such as those selected in a column; saved as Value elements with their kind and text
    /// (an attribute, so that spaces and line breaks read back as written).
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

        /// <summary>
        /// Adds the values saved under the element.
        /// </summary>
        public void Read(XElement element)
        {
            foreach (XElement value in element.Elements("Value"))
            {
                Add(new Cell(value.GetXAttributeEnumValue("Type", CellType.Text), value.GetXAttributeValue("Text", true, false), 0m, default(System.DateTime)));
            }
        }

        public IEnumerable<XElement> Save()
        {
            return this.Select(cell => new XElement("Value", new XAttribute("Type", cell.Type), new XAttribute("Text", cell.Text)));
        }
    }
}
