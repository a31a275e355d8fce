/*
 * Copies grid and dataset content to the clipboard as text, and answers whether a grid's cursor is
 * on a copyable cell or selected column. Small copies go straight through CopyToClipboard. The two
 * async copy methods ask for confirmation at 100,000 cells or more, show a wait cursor and busy
 * dialog, build the text on a worker task, and then put it on the clipboard back on the calling
 * context. Any failure goes first to the handler registered through ErrorHandler, if one is set,
 * and then to an error message box.
 */
using App.Controls;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;

internal static class ClipboardHelper
{
    /// <summary>
    /// Shared by every method here; while it is null, errors are only shown to the user and not
    /// forwarded.
    /// </summary>
    private static Action<System.Exception> errorHandler;

    public static Action<System.Exception> ErrorHandler()
    {
        return errorHandler;
    }
    public static void ErrorHandler(Action<System.Exception> handler)
    {
        errorHandler = handler;
    }

    public static void CopyToClipboard(string text)
    {
        try
        {
            Morph.CSContracts.Util.WinFormsUtil.CopyToClipboard(text, 10, 10);
        }
        catch (System.Exception ex)
        {
            ErrorHandler()?.Invoke(ex);


            MessageDialogs.ShowError("Error when copying a string to the clipboard: " + ex.Message);
        }
    }

    public static bool HasValidCell(DataGridControl grid)
    {
        // A cell counts as valid only when both the cursor row and the cursor column are
        // non-negative, so a -1 in either one fails the check.
        return grid.GetCursorRow() > -1 && grid.GetCursorColumn() > -1;
    }
    public static void CopyCellText(DataGridControl grid)
    {
        var text = grid.GetCursorCellText();
        // A null cell text copies nothing, but an empty string is still passed on to the
        // clipboard.
        if (text != null)
        {
            CopyToClipboard(text);
        }
    }


    public static bool CanCopySelectedColumn(DataGridControl grid)
    {
        // Unlike IsColumnSelected, this also requires at least one item in the grid, so a selected
        // column in an empty grid cannot be copied.
        return grid.HasColumnSelection() && grid.GetItemCount() > 0 && grid.GetCursorColumn() > -1 && grid.GetSelectedColumns().Contains(grid.GetCursorColumn());
    }
    public static async void CopyColumnsAsync(Morph.FSContracts.IDataset dataset, System.Collections.Generic.List<int> columns)
    {
        // A null dataset, a dataset with no fields, or a null or empty column list returns
        // silently before the cursor or any dialog is touched.
        if (dataset == null || dataset.Fields.Length == 0 || columns.IsListNullOrEmpty())
        {
            return;
        }
        // The threshold counts cells, that is rows times columns: 25,000 rows by 4 columns gives
        // 100,000 and triggers the prompt. Declining returns before any UI state changes.
        if (dataset.Length * columns.Count >= 100000)
        {
            if (!MessageDialogs.ConfirmYesNo("Copy over 100 000 cells can be long (This may take several minutes).\nDo you want to continue?", null))
            {
                return;
            }
        }
        // The cursor and busy dialog are set here, and both the success path and the catch reset
        // them, so every exit after this point restores them.
        Mouse.OverrideCursor = Cursors.Wait;
        DialogHost.ShowBusy("Copy in progress (please wait)...", null, null, 500);
        string text;
        try
        {
            // The text is built on a thread-pool thread, and the await resumes on the calling
            // context before the clipboard is touched.
            text = await Task.Run(() =>
            {
                return BuildColumnsText(dataset, columns);
            });
            DialogHost.CloseBusy();
            // An empty result leaves the clipboard unchanged.
            if (!string.IsNullOrEmpty(text))
            {
                WinFormsUtil.CopyToClipboard(text, 10, 10);
            }
            Mouse.OverrideCursor = null;
        }
        catch (System.Exception ex)
        {
            Mouse.OverrideCursor = null;
            DialogHost.CloseBusy();
            ErrorHandler()?.Invoke(ex);


            MessageDialogs.ShowError("Error when generating and copying data: " + ex.Message);
        }
    }

    public static bool IsColumnSelected(DataGridControl grid)
    {
        // Same test as CanCopySelectedColumn, without the item count check.
        return grid.HasColumnSelection() && grid.GetCursorColumn() > -1 && grid.GetSelectedColumns().Contains(grid.GetCursorColumn());
    }

    public static void CopyLines(System.Collections.Generic.List<string> lines)
    {
        if (!lines.IsListNullOrEmpty())
        {
            // Lines are joined with CRLF and no trailing break, so ["a","b"] becomes "a\r\nb".
            CopyToClipboard(string.Join("\r\n", lines));
        }
    }

    internal static string BuildColumnsText(Morph.FSContracts.IDataset dataset, System.Collections.Generic.List<int> columns)
    {
        // Builds a tab-separated table: a header row of field names, then one line per dataset
        // row, with values in the order the columns list gives.
        var builder = new StringBuilder();

        // Each column's metadata is kept during the header pass, so the row loop can format cells
        // by the index i.
        var metas = new List<MetaColumn>();
        for (var i = 0; i <= columns.Count - 1; i++)
        {
            var column = columns[i];

            var metaColumn = dataset.Fields[column].MetaColumn;
            builder.Append(dataset.Fields[column].Name);
            // Tabs go only between values and never after the last one, in the header and in the
            // rows.
            if (i < columns.Count - 1)
            {
                builder.Append('\t');
            }

            metas.Add(metaColumn);
        }

        for (var row = 0; row <= dataset.Length - 1; row++)
        {
            // The break goes before each row. If every header name is empty, the builder is still
            // empty at the first row and no break is put before it.
            if (builder.Length > 0)
            {
                builder.Append("\r\n");
            }
            for (var i = 0; i <= columns.Count - 1; i++)
            {
                var column = columns[i];

                var cell = Morph.CSContracts.Util.ContractsUtil.GetCell(dataset, column, row);
                // Each cell is formatted with the format stored in its column's metadata.
                var text = Morph.CSContracts.Util.ContractsUtil.GetCellText(cell, metas[i].Format, null);

                // A value holding a tab, a quote or a line break is put in quotes, its quotes doubled.
                text = StringUtil.QuoteIfNeeded(text, "\t");

                builder.Append(text);
                if (i < columns.Count - 1)
                {
                    builder.Append('\t');
                }
            }
        }

        return builder.ToString();
    }


    public static string JoinCells(System.Collections.Generic.IEnumerable<Morph.FSContracts.Cell> cells)
    {
        // A null or empty sequence gives an empty string, not null.
        if (cells.IsEnumerableNullOrEmpty())
        {
            return string.Empty;
        }

        var builder = new StringBuilder();

        foreach (var cell in cells)
        {
            // A CRLF goes before each cell once the builder holds text, so three cells give
            // "a\r\nb\r\nc".
            if (builder.Length > 0)
            {
                builder.Append("\r\n");
            }
            builder.Append(cell.ToString());
        }

        return builder.ToString();
    }

    public static async void CopyCellsAsync(System.Collections.Generic.IEnumerable<Morph.FSContracts.Cell> cells)
    {
        if (cells.IsEnumerableNullOrEmpty())
        {
            return;
        }
        // Here the threshold counts cells directly, not rows times columns.
        if (cells.Count() >= 100000)
        {
            if (!MessageDialogs.ConfirmYesNo("Copy over 100 000 cells can be long (This may take several minutes).\nDo you want to continue?", null))
            {
                return;
            }
        }
        Mouse.OverrideCursor = Cursors.Wait;
        DialogHost.ShowBusy("Copy in progress (please wait)...", null, null, 500);
        string text;
        try
        {
            // JoinCells runs off the calling thread; the steps around it mirror CopyColumnsAsync.
            text = await Task.Run(() =>
            {
                return JoinCells(cells);
            });
            DialogHost.CloseBusy();
            if (!string.IsNullOrEmpty(text))
            {
                WinFormsUtil.CopyToClipboard(text, 10, 10);
            }
            Mouse.OverrideCursor = null;

        }
        catch (System.Exception ex)
        {
            Mouse.OverrideCursor = null;
            DialogHost.CloseBusy();
            ErrorHandler()?.Invoke(ex);


            MessageDialogs.ShowError("Error when generating and copying data: " + ex.Message);
        }
    }

}
