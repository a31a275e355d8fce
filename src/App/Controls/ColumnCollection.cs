using System.Collections.ObjectModel;
using Morph.Controls.DataGrid;

namespace App.Controls
{
    /// <summary>
    /// The columns of a grid; a column put in here belongs to the grid.
    /// </summary>
    internal sealed class ColumnCollection : Collection<DataGridColumn>
    {
        private DataGridControl dataGrid;

        public ColumnCollection(DataGridControl dataGrid)
        {
            this.dataGrid = dataGrid;
        }

        /// <summary>
        /// Hands the columns, and those added later, to the grid.
        /// </summary>
        public void SetDataGrid(DataGridControl value)
        {
            dataGrid = value;
            foreach (DataGridColumn column in this)
            {
                column.DataGrid = value;
            }
        }

        protected override void InsertItem(int index, DataGridColumn item)
        {
            item.DataGrid = dataGrid;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, DataGridColumn item)
        {
            item.DataGrid = dataGrid;
            base.SetItem(index, item);
        }
    }
}
