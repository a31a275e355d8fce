using System.Xml.Linq;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.CSContracts
{
    /// <summary>
    /// Save writes members by name and Read parses them back, so renaming one breaks filters
    /// already stored.
    /// </summary>
    internal enum FilterSortColumn
    {
        None,
        Value,
        Count
    }

    internal enum SortOrderWithNone
    {
        None,
        Asc,
        Desc
    }

    /// <summary>
    /// What a column card keeps: its column, widths, sort and selected values.
    /// </summary>
    internal sealed class Filter
    {
        public string ColumnName { get; set; } = string.Empty;

        public int Width { get; set; }

        public int ValueColumnWidth { get; set; }

        public int CountColumnWidth { get; set; }

        public FilterSortColumn SortColumn { get; set; }

        public SortOrderWithNone SortOrder { get; set; }

        public CellSet Values { get; private set; } = new CellSet();

        /// <summary>
        /// Reads a filter; its values only when includeValues.
        /// </summary>
        public static Filter Read(XElement element, bool includeValues)
        {
            Filter filter = new Filter()
            {
                ColumnName = element.GetXAttributeValue("ColumnName", true, false),
                Width = element.GetXAttributeIntValue("Width", 0),
                ValueColumnWidth = element.GetXAttributeIntValue("ValueColumnWidth", 0),
                CountColumnWidth = element.GetXAttributeIntValue("CountColumnWidth", 0),
                SortColumn = element.GetXAttributeEnumValue("SortColumn", FilterSortColumn.None),
                SortOrder = element.GetXAttributeEnumValue("SortOrder", SortOrderWithNone.None)
            };
            if (includeValues)
            {
                // The values sit inside the filter's own element. Read and Save must be called
                // with the same includeValues.
                filter.Values.Read(element);
            }
            return filter;
        }

        public XElement Save(string name, bool includeValues)
        {
            XElement element = new XElement(name,
                new XAttribute("ColumnName", ColumnName),
                new XAttribute("Width", Width),
                new XAttribute("ValueColumnWidth", ValueColumnWidth),
                new XAttribute("CountColumnWidth", CountColumnWidth),
                new XAttribute("SortColumn", SortColumn),
                new XAttribute("SortOrder", SortOrder));
            if (includeValues)
            {
                element.Add(Values.Save());
            }
            return element;
        }

        public Filter Clone()
        {
            // MemberwiseClone would share the CellSet. Values gets a new one built from the
            // original's, so a change of selection in the clone is not made through the original's
            // set.
            Filter filter = (Filter)MemberwiseClone();
            filter.Values = new CellSet(Values);
            return filter;
        }
    }
}
