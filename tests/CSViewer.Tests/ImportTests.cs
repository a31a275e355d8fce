/*
 * Tests reading delimited text into a dataset: headers and cell types, quoting, separators,
 * skipped and limited lines, rows that don't fit the header, encodings, several files joined by
 * column name, and folder searches. Each test instance writes its files to its own temporary
 * folder, which Dispose deletes. Read is shared with the other test classes: it turns the settings
 * into an import action, adds one progress item per file path and reads the dataset without
 * cancellation, so a caller can pass a list and inspect each file's status afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.FSContracts;
using Xunit;

public class ImportTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("csviewer").FullName;

    public void Dispose()
    {
        Directory.Delete(folder, true);
    }

    private string Write(string name, string text, Encoding encoding = null)
    {
        string path = Path.Combine(folder, name);
        // UTF-8 without a byte order mark unless an encoding is passed, so only the UTF-16 file in
        // the encoding test carries one.
        File.WriteAllText(path, text, encoding ?? new UTF8Encoding(false));
        return path;
    }

    private ImportSettings Single(string name, string text)
    {
        ImportSettings settings = new ImportSettings();
        settings.Source().FileName = Write(name, text);
        return settings;
    }

    /// <summary>
    /// Reads as the main window does: one progress item per file of the import action.
    /// </summary>
    internal static Dataset Read(ImportSettings settings, List<FileLoadItem> items = null)
    {
        ImportDelimitedTextAction action = settings.ToImportAction();
        items = items ?? new List<FileLoadItem>();
        // One item per path in the order GetFilePaths gives them; the multi-file test relies on
        // this order to find the missing file's item at index 2.
        items.AddRange(action.InputFileDefinition.GetFilePaths().Select(path => new FileLoadItem(path)));
        return action.ReadDataset(items, CancellationToken.None);
    }

    private static string[] Names(Dataset dataset)
    {
        return dataset.Fields.Select(field => field.Name).ToArray();
    }

    private static string[] Row(Dataset dataset, int row)
    {
        // The text of each cell across the dataset's width, for one row.
        return Enumerable.Range(0, dataset.Width).Select(column => dataset[column, row].Text).ToArray();
    }

    [Fact]
    public void OpeningADelimitedFileGivesItsColumnsRowsAndKindsOfValues()
    {
        List<FileLoadItem> items = new List<FileLoadItem>();
        // The blank line between the two data lines is not a row: the dataset has two rows and row
        // 1 is Bob's.
        Dataset dataset = Read(Single("a.csv", "Name,Amount,Day,When\nAnn,12,2026-01-05,2026-01-05 10:30\n\nBob,-1.5,,x\n"), items);

        Assert.Equal(new[] { "Name", "Amount", "Day", "When" }, Names(dataset));
        Assert.Equal(2, dataset.Length);
        Assert.Equal(new[] { "Bob", "-1.5", "", "x" }, Row(dataset, 1));
        // Row 0's cells are typed one by one: Ann is text, 12 a number, 2026-01-05 a date and the
        // value with a time a date-time.
        Assert.Equal(new[] { CellType.Text, CellType.Number, CellType.Date, CellType.DateTime },
            Enumerable.Range(0, 4).Select(column => dataset[column, 0].Type));
        Assert.True(dataset[1, 0].IsInteger);
        Assert.Equal(-1.5m, dataset[1, 1].Number);
        Assert.False(dataset[1, 1].IsInteger);
        // The missing Day value is an Empty cell, and x in the column that held a date-time stays
        // Text, since each cell gets its own type.
        Assert.Equal(CellType.Empty, dataset[2, 1].Type);
        Assert.Equal(CellType.Text, dataset[3, 1].Type);
        // The When column's meta column width is 80 although its longest value is 16 characters.
        Assert.Equal(80, dataset.Fields[3].MetaColumn.Width);
        Assert.Equal(1, dataset.FindFieldIndex("Amount").Value);
        Assert.Null(dataset.FindField("Missing"));
        // The file's progress item ends as Loaded, with the display status 2, matching the two
        // rows read.
        Assert.Equal(FileLoadStatus.Loaded, items[0].Status);
        Assert.Equal("2", items[0].DisplayStatus);
    }

    [Fact]
    public void QuotedValuesHoldSeparatorsLineBreaksAndDoubledQuotesUnlessQuotingIsIgnored()
    {
        // Quoted values keep the separator and the CRLF, and a doubled quote reads back as one
        // quote.
        ImportSettings settings = Single("q.csv", "A,B\r\n\"x,y\",\"line1\r\nline2 \"\"q\"\"\"\r\n");
        Assert.Equal(new[] { "x,y", "line1\r\nline2 \"q\"" }, Row(Read(settings), 0));

        // With quoting ignored, quotes stay as text, the comma inside splits the value and the
        // CRLF ends the row: the first row gets three values, the third kept in a new column, and
        // the rest starts row 1.
        settings.IgnoreQuoting(true);
        settings.AddColumnsForExtraValues(true);
        Dataset dataset = Read(settings);
        Assert.Equal(new[] { "\"x", "y\"", "\"line1" }, Row(dataset, 0));
        Assert.Equal("line2 \"\"q\"\"\"", dataset[0, 1].Text);
    }

    [Fact]
    public void SeparatorsDecimalSeparatorAndLinesFollowTheSettings()
    {
        // The first line is skipped before the header, then only two of the three data lines are
        // kept.
        ImportSettings settings = Single("s.txt", "skip me\nA||B\n1,5||2\n3||4\n5||6\n");
        settings.Separator().SeparatorType = TextSeparatorType.Custom;
        // The custom separator is set as the hex form of its characters, here the two characters
        // of ||.
        settings.Separator().CustomSeparator = TextSeparator.CharsToHexString(new[] { '|', '|' });
        // With the comma as decimal separator, 1,5 reads as the number 1.5.
        settings.NumberSeparator(DecimalSeparator.Comma);
        settings.SkipLines(1);
        settings.MaxLines(2);
        Dataset dataset = Read(settings);
        Assert.Equal(new[] { "A", "B" }, Names(dataset));
        Assert.Equal(2, dataset.Length);
        Assert.Equal(1.5m, dataset[0, 0].Number);

        // Without headers, columns are named Column1 and Column2, skip and limit set to 0 drop no
        // lines, and all five lines become rows, "skip me" filling only the first column.
        settings.ColumnsDontHaveHeaders(true);
        settings.SkipLines(0);
        settings.MaxLines(0);
        dataset = Read(settings);
        Assert.Equal(new[] { "Column1", "Column2" }, Names(dataset));
        Assert.Equal(new[] { "skip me", "" }, Row(dataset, 0));
        Assert.Equal(5, dataset.Length);

        // With this separator type the line is not split at ||, so row 1 is the single value A||B.
        settings.Separator().SeparatorType = TextSeparatorType.次数;
        Assert.Equal(new[] { "A||B" }, Row(Read(settings), 1));
    }

    [Fact]
    public void RowsThatDoNotFitTheHeaderGiveErrorsOrNewColumns()
    {
        // Under header A,B: row 1 has an extra value, row 2 lacks one, and row 3 opens a quote
        // that is never closed.
        ImportSettings settings = Single("e.csv", "A,B\n1,2,3\n4\n\"open,5\n");
        settings.ShowParsingErrors(true);
        Dataset dataset = Read(settings);
        // With parsing errors shown, the extra value joins the last cell as "2,3" and that cell is
        // an Error, as are the short row's missing cell and the cell of the unclosed quote.
        Assert.Equal(new[] { "1", "2,3" }, Row(dataset, 0));
        Assert.Equal(CellType.Error, dataset[1, 0].Type);
        Assert.Equal(CellType.Error, dataset[1, 1].Type);
        Assert.Equal(CellType.Error, dataset[0, 2].Type);

        settings.ShowParsingErrors(false);
        // Adding columns instead gives the extra value its own Column3 and pads the short row with
        // Empty cells.
        settings.AddColumnsForExtraValues(true);
        dataset = Read(settings);
        Assert.Equal(new[] { "A", "B", "Column3" }, Names(dataset));
        Assert.Equal(new[] { "1", "2", "3" }, Row(dataset, 0));
        Assert.Equal(new[] { "4", "", "" }, Row(dataset, 1));
        Assert.Equal(CellType.Empty, dataset[1, 1].Type);
    }

    [Fact]
    public void TheEncodingIsTheChosenOneUnlessAByteOrderMarkSaysOtherwise()
    {
        ImportSettings settings = new ImportSettings();
        // The text is written in code page 1252 and read with that code page, giving Ä as the
        // header.
        settings.Source().FileName = Write("l.csv", "Ä\nö\n", Encoding.GetEncoding(1252));
        settings.Encoding().EncodingType = TextEncodingType.CodePage;
        settings.Encoding().CodePage = 1252;
        Assert.Equal(new[] { "Ä" }, Names(Read(settings)));

        // The UTF-16 file with its byte order mark is read correctly although the settings still
        // name code page 1252.
        settings.Source().FileName = Write("u.csv", "Ä\nö\n", new UnicodeEncoding(false, true));
        Assert.Equal(new[] { "ö" }, Row(Read(settings), 0));
    }

    [Fact]
    public void SeveralFilesJoinTheirColumnsByNameWithTheFileOfEachRow()
    {
        // The two files share only column Y, and the third name given has no file.
        string a = Write("a.csv", "X,Y\n1,2\n");
        string b = Write("b.csv", "Y,Z\n3,4\n");
        ImportSettings settings = new ImportSettings();
        settings.Source().SetMode(SelectionMode2.MultipleSelect);
        settings.Source().SetFolderPath(folder);
        settings.Source().GetFileNames().AddRange(new[] { "a.csv", "b.csv", "gone.csv" });
        // Including file paths adds a FilePath column holding each row's source file path.
        settings.Source().SetIncludeFilePaths(true);
        List<FileLoadItem> items = new List<FileLoadItem>();
        Dataset dataset = Read(settings, items);

        // FilePath comes first, then X, Y and Z as the files bring them; each row is empty in the
        // columns its file lacks.
        Assert.Equal(new[] { "FilePath", "X", "Y", "Z" }, Names(dataset));
        Assert.Equal(new[] { a, "1", "2", "" }, Row(dataset, 0));
        Assert.Equal(new[] { b, "", "3", "4" }, Row(dataset, 1));
        // The missing file fails its own item while the other files are still read.
        Assert.True(items[2].IsFailed);

        // With only Z chosen, the FilePath column still comes along.
        settings.LoadAllColumns(false);
        settings.ColumnNames().Add("Z");
        Assert.Equal(new[] { "FilePath", "Z" }, Names(Read(settings)));

        // The file's own FilePath column keeps its values beside the paths.
        string c = Write("c.csv", "FilePath,V\nown,1\n");
        settings.LoadAllColumns(true);
        settings.Source().GetFileNames().Clear();
        settings.Source().GetFileNames().Add("c.csv");
        dataset = Read(settings);
        // The added path column is named FilePath_ because the file has a FilePath column of its
        // own.
        Assert.Equal(new[] { "FilePath_", "FilePath", "V" }, Names(dataset));
        Assert.Equal(new[] { c, "own", "1" }, Row(dataset, 0));
    }

    [Fact]
    public void AFolderSearchFindsFilesByTextWildcardOrRegularExpression()
    {
        foreach (string name in new[] { "sales-2025.csv", "Sales-2026.txt", "costs.csv" })
        {
            Write(name, "A\n1\n");
        }
        // ListMatchingFiles gives full paths; the helper keeps file names only and sorts them
        // ordinally, so the expected arrays don't depend on the file system's order.
        Func<string, string, TextMatchMode, string[]> find = (text, extension, mode) =>
            InputFileSettings.ListMatchingFiles(folder, text, extension, mode).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal).ToArray();

        // Plain text matches anywhere in the name regardless of case, and * lets any extension
        // through.
        Assert.Equal(new[] { "Sales-2026.txt", "sales-2025.csv" }, find("SALES", "*", TextMatchMode.PlainText));
        // An empty text matches every name, and the extension .CSV matches .csv files regardless
        // of case.
        Assert.Equal(new[] { "costs.csv", "sales-2025.csv" }, find("", ".CSV", TextMatchMode.PlainText));
        // The wildcard pattern leaves only sales-2025.csv: costs.csv lacks the sales start and
        // Sales-2026.txt the .csv end.
        Assert.Equal(new[] { "sales-2025.csv" }, find("sales*.csv", "*", TextMatchMode.WildCard));
        // In regular expression mode the .txt file is found as well, although the extension given
        // is csv.
        Assert.Equal(new[] { "Sales-2026.txt", "sales-2025.csv" }, find(@"-20\d\d\.", "csv", TextMatchMode.RegExp));

        ImportSettings settings = new ImportSettings();
        // Search mode reads the files the search finds in the folder; only costs.csv matches, with
        // its one row.
        settings.Source().SetMode(SelectionMode2.MultipleSearch);
        settings.Source().SetFolderPath(folder);
        settings.Source().SetSearchString("costs");
        settings.Source().SetSearchExtension("*");
        Assert.Equal(1, Read(settings).Length);
    }
}
