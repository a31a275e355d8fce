using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Actions;

namespace Morph.CSContracts
{
    /// <summary>
    /// The column cards of a view, in their order.
    /// </summary>
    internal sealed class FilterCollection : List<Filter>
    {
        public void Read(XElement element, bool includeValues)
        {
            Clear();
            AddRange(element.Elements("Filter").Select(filter => Filter.Read(filter, includeValues)));
        }

        public XElement Save(string name, bool includeValues)
        {
            return new XElement(name, this.Select(filter => filter.Save("Filter", includeValues)));
        }

        public FilterCollection Clone()
        {
            FilterCollection filters = new FilterCollection();
            filters.AddRange(this.Select(filter => filter.Clone()));
            return filters;
        }

        /// <summary>
        /// An action for each filter that has selected values.
        /// </summary>
        public IEnumerable<SelectionFilterAction> ToActions()
        {
            return this.Where(filter => filter.Values.Count > 0).Select(filter => new SelectionFilterAction(filter.ColumnName, filter.Values));
        }
    }
}
