/*
 * A grid column that displays a named property of each row object, with optional text alignment, a
 * separate property name for sorting and the current sort direction.
 */
using System.ComponentModel;
using System.Windows;

namespace Morph.Controls.DataGrid
{
    /// <summary>
    /// DataGrid column for object's property.
    /// </summary>
    internal class ObjectGridColumn : DataGridColumn
    {
        public string PropertyName { get; set; } = string.Empty;
        public string SortPropertyName { get; set; } = string.Empty;


        /// <summary>
        /// Leaves width at the base default of 80, alignment at Left and the sort property empty.
        /// </summary>
        public ObjectGridColumn(string name, string propertyName)
            : base(name)
        {
            PropertyName = propertyName;
        }

        public ObjectGridColumn(string name, string propertyName, int width, TextAlignment alignment = TextAlignment.Left,
            string sortPropertyName = "")
            : base(name, width)
        {
            PropertyName = propertyName;
            Alignment = alignment;
            SortPropertyName = sortPropertyName;
        }


        public TextAlignment Alignment { get; set; }


        /// <summary>
        /// null - column is not sorted.
        /// </summary>
        public ListSortDirection? SortDirection { get; set; }
    }
}
