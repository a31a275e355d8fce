using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Morph.FSContracts;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Reads one or several delimited text files into one dataset.
    /// </summary>
    internal sealed class ImportDelimitedTextAction : ActionBase
    {
        /// <summary>
        /// The name of the column with each row's file, when the files' paths are included.
        /// </summary>
        public const string FilePathColumnName = "FilePath";

        public InputFileDefinition InputFileDefinition { get; set; }

        /// <summary>
        /// The lines passed over at the start of each file, before its header row.
        /// </summary>
        public TypifiedNumber SkipLines { get; set; } = new TypifiedNumber(0);

        /// <summary>
        /// The most rows read from each file; 0 reads them all.
        /// </summary>
        public TypifiedNumber MaxLines { get; set; } = new TypifiedNumber(0);

        public TextSeparator Separator { get; set; } = new TextSeparator();

        public TextEncoding Encoding { get; set; } = new TextEncoding();

        public DecimalSeparator DecimalSeparator { get; set; }

        /// <summary>
        /// Whether values that do not fit the layout (missing, extra, an unclosed quote) become error cells.
        /// </summary>
        public bool ShowParsingErrors { get; set; }

        public bool IgnoreQuoting { get; set; }

        public bool AddColumnsWhenRowsHaveMoreValuesThanHeaders { get; set; }

        public bool ColumnsDontHaveHeaders { get; set; }

        public bool LoadAllColumns { get; set; } = true;

        /// <summary>
        /// The columns read when not all are.
        /// </summary>
        public StringCollection ColumnNames { get; set; } = new StringCollection();

        public MetaColumnCollection MetaColumns { get; private set; } = new MetaColumnCollection();

        public override XElement Save(string name)
        {
            return new XElement(name,
                InputFileDefinition.Save("InputFileDefinition"),
                new XAttribute("SkipLines", SkipLines.Value),
                new XAttribute("MaxLines", MaxLines.Value),
                Separator.Save("Separator"),
                Encoding.Save("Encoding"),
                new XAttribute("DecimalSeparator", DecimalSeparator),
                new XAttribute("ShowParsingErrors", ShowParsingErrors),
                new XAttribute("IgnoreQuoting", IgnoreQuoting),
                new XAttribute("AddColumnsWhenRowsHaveMoreValuesThanHeaders", AddColumnsWhenRowsHaveMoreValuesThanHeaders),
                new XAttribute("ColumnsDontHaveHeaders", ColumnsDontHaveHeaders),
                new XAttribute("LoadAllColumns", LoadAllColumns),
                ColumnNames.Save("ColumnNames"),
                new XElement("MetaColumns", MetaColumns.Select(column => new XElement("MetaColumn", new XAttribute("Name", column.Key), new XAttribute("Width", column.Value.Width)))));
        }

        /// <summary>
        /// Reads the files into one dataset; columns of the same name are joined, and a column that a
        /// file lacks is empty in its rows. Each file's item tells how its loading stands; a file that
        /// cannot be read is marked failed and left out.
        /// </summary>
        public Dataset ReadDataset(List<FileLoadItem> files, CancellationToken cancellationToken)
        {
            List<string> names = new List<string>();
            List<List<Cell>> columns = new List<List<Cell>>();
            int rowCount = 0;
            // The column of the files' paths takes a name that the files' own columns do not have.
            string filePathName = FilePathColumnName;

            foreach (FileLoadItem file in files)
            {
                cancellationToken.ThrowIfCancellationRequested();
                file.Status = FileLoadStatus.Loading;
                List<string> header = new List<string>();
                List<Cell[]> rows;
                try
                {
                    rows = ReadFile(file, header, cancellationToken);
                }
                catch (Exception ex) when (!(ex is OperationCanceledException))
                {
                    file.ErrorMessage = ex.Message;
                    file.Status = FileLoadStatus.Failed;
                    continue;
                }

                if (InputFileDefinition.IncludeFilePaths)
                {
                    while (header.Contains(filePathName))
                    {
                        filePathName += "_";
                    }
                    header.Insert(0, filePathName);
                    Cell path = Cell.Parse(file.FilePath, DecimalSeparator);
                    rows = rows.Select(row => new[] { path }.Concat(row).ToArray()).ToList();
                }

                int[] map = header.Select(name => GetColumnIndex(name, names, columns, rowCount)).ToArray();
                foreach (Cell[] row in rows)
                {
                    rowCount++;
                    for (int i = 0; i < row.Length; i++)
                    {
                        columns[map[i]].Add(row[i]);
                    }
                    foreach (List<Cell> column in columns)
                    {
                        while (column.Count < rowCount)
                        {
                            column.Add(Cell.Empty);
                        }
                    }
                }
                file.Status = FileLoadStatus.Loaded;
            }

            List<Field> fields = new List<Field>();
            for (int i = 0; i < names.Count; i++)
            {
                if (LoadAllColumns || (names[i] == filePathName && InputFileDefinition.IncludeFilePaths) || ColumnNames.Contains(names[i]))
                {
                    MetaColumn metaColumn = new MetaColumn() { Width = new ViewSettings().GetMaxLength() };
                    fields.Add(new Field(names[i], metaColumn, new Column(columns[i].ToArray())));
                }
            }
            return new Dataset(fields.ToArray());
        }

        /// <summary>
        /// Reads one file's header (filled in) and rows; a row may be shorter than the header, which
        /// can grow while the rows are read.
        /// </summary>
        private List<Cell[]> ReadFile(FileLoadItem file, List<string> header, CancellationToken cancellationToken)
        {
            string text;
            using (StreamReader reader = new StreamReader(file.FilePath, Encoding.GetEncoding(), true))
            {
                text = reader.ReadToEnd();
            }

            string separator = Separator.GetSeparatorString();
            DelimitedTextParser parser = new DelimitedTextParser(text, separator, IgnoreQuoting);
            parser.SkipLines(SkipLines.Value);

            if (!ColumnsDontHaveHeaders)
            {
                foreach (string name in parser.ReadRecord() ?? new List<string>())
                {
                    string unique = name.Length == 0 ? "Column" + (header.Count + 1) : name;
                    header.Add(header.Contains(unique) ? unique + " (" + (header.Count + 1) + ")" : unique);
                }
            }

            List<Cell[]> rows = new List<Cell[]>();
            List<string> values;
            while ((MaxLines.Value <= 0 || rows.Count < MaxLines.Value) && (values = parser.ReadRecord()) != null)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (values.Count == 1 && values[0].Length == 0 && !parser.HasUnclosedQuote)
                {
                    // A blank line.
                    continue;
                }

                if (values.Count > header.Count && (ColumnsDontHaveHeaders || AddColumnsWhenRowsHaveMoreValuesThanHeaders))
                {
                    while (header.Count < values.Count)
                    {
                        header.Add("Column" + (header.Count + 1));
                    }
                }

                Cell[] row = new Cell[header.Count];
                for (int i = 0; i < row.Length; i++)
                {
                    row[i] = i >= values.Count ? (ShowParsingErrors ? Cell.Error(string.Empty) : Cell.Empty) : Cell.Parse(values[i], DecimalSeparator);
                }

                int last = Math.Min(values.Count, row.Length) - 1;
                if (ShowParsingErrors && last >= 0 && (values.Count > row.Length || parser.HasUnclosedQuote))
                {
                    // The last value takes the extra values that have no column.
                    row[last] = Cell.Error(string.Join(separator, values.Skip(last)));
                }
                rows.Add(row);
                file.LinesLoaded = rows.Count;
            }
            return rows;
        }

        /// <summary>
        /// The index of the column of this name, added (empty in the rows so far) when there is none.
        /// </summary>
        private static int GetColumnIndex(string name, List<string> names, List<List<Cell>> columns, int rowCount)
        {
            int index = names.IndexOf(name);
            if (index < 0)
            {
                index = names.Count;
                names.Add(name);
                columns.Add(Enumerable.Repeat(Cell.Empty, rowCount).ToList());
            }
            return index;
        }
    }
}
