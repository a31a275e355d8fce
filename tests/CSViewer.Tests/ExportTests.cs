/*
 * Tests writing a read dataset out again, first as delimited text under changing export settings
 * and then as a saved project whose table carries the import action and filter actions. Each test
 * instance gets its own temporary folder, which Dispose deletes with everything in it. The Import
 * helper writes the given text as in.csv in that folder and returns import settings pointing at
 * it, so each test starts from a file it controls.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.FSContracts;
using Xunit;

public class ExportTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("csviewer").FullName;

    public void Dispose()
    {
        Directory.Delete(folder, true);
    }

    private ImportSettings Import(string text)
    {
        ImportSettings settings = new ImportSettings();
        settings.Source().FileName = Path.Combine(folder, "in.csv");
        File.WriteAllText(settings.Source().FileName, text);
        return settings;
    }

    [Fact]
    public void TheViewIsWrittenAsADelimitedTextFile()
    {
        // Semicolon separated with comma decimals: "a;b" holds the separator, 1,5 is a decimal
        // number, " x " has spaces to trim, and 00123 and 1e3 check that number-like texts keep
        // their written form.
        ImportSettings import = Import("Name;Amount\n\"a;b\";1,5\n\" x \";\"say \"\"hi\"\"\"\nü;00123\n1e3;2\n");
        import.Separator().SeparatorType = TextSeparatorType.Semicolon;
        import.NumberSeparator(DecimalSeparator.Comma);
        Dataset dataset = ImportTests.Read(import);

        // The export settings start from the import settings, so the first write keeps the
        // semicolon separator without setting it again.
        ExportSettings export = ExportSettings.FromSettingsSource(import);
        export.FileName = Path.Combine(folder, "out.csv");
        export.SetDecimalSeparator(DecimalSeparator.Dot);
        export.SetTrimValues(true);
        export.SetWriteBom(true);
        export.WriteFile(dataset);
        byte[] bytes = File.ReadAllBytes(export.FileName);
        // The BOM asked for is the three UTF-8 bytes at the start; after it, 1,5 becomes 1.5, " x
        // " is trimmed to x, and only the values holding the separator or quotes are quoted.
        Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, bytes.Take(3));
        Assert.Equal("Name;Amount\r\n\"a;b\";1.5\r\nx;\"say \"\"hi\"\"\"\r\nü;00123\r\n1e3;2\r\n", Encoding.UTF8.GetString(bytes, 3, bytes.Length - 3));

        // Second write: comma separator and comma decimal, a code page encoding, no trimming and
        // fixed width.
        export.GetTextSeparator().SeparatorType = TextSeparatorType.Comma;
        export.SetDecimalSeparator(DecimalSeparator.Comma);
        export.GetTextEncoding().EncodingType = TextEncodingType.CodePage;
        export.SetTrimValues(false);
        export.SetWrapTextMode(WrapTextMode.FixedWidth);
        // Written from a profile view's filtered dataset; with no field views created, all five
        // rows are still there.
        export.WriteFile(new Morph.FSContracts.Profiling.Views.ProfileDatasetView(dataset).FilteredDataset);
        // Fixed width pads each value to its column's widest written text, quotes included: Name,
        // "a;b" and " x " take 4, and Amount takes 12, the length of the quoted say ""hi"" value,
        // so "1,5" (5 characters) gets 7 spaces; a;b is no longer quoted while 1,5 is.
        Assert.Equal("Name,Amount      \r\na;b ,\"1,5\"       \r\n x  ,\"say \"\"hi\"\"\"\r\nü   ,00123       \r\n1e3 ,2           \r\n",
            Encoding.GetEncoding(1252).GetString(File.ReadAllBytes(export.FileName)));
    }

    [Fact]
    public void TheProjectForTheDataToolHoldsTheTableWithItsActions()
    {
        // Built as ProjectExporter.ExportProject builds it.
        ImportProfile profile = new ImportProfile();
        profile.Settings(Import("City\nRome\n"));
        profile.Columns().Add(new ViewSettings("City"));
        Filter filter = new Filter() { ColumnName = "City" };
        filter.Values.Add(Cell.Parse("Rome", DecimalSeparator.Dot));
        profile.Filters().Add(filter);
        // A filter with no values; the single SelectionFilterAction asserted at the end shows
        // ToActions leaves it out.
        profile.Filters().Add(new Filter() { ColumnName = "Other" });

        Project project = new Project();
        Table table = new Table(profile.SourceFileName());
        project.DefaultModule.Groups[0].ModelObjects.Add(table);
        ImportDelimitedTextAction action = profile.Settings().ToImportAction();
        foreach (ViewSettings column in profile.Columns())
        {
            // RequestNew gives a pair whose first item is the meta column for the name; its width
            // comes from the column setting's max length, never set here and saved as 80.
            var requested = action.MetaColumns.RequestNew(column.GetName());
            requested.Item1.Width = column.GetMaxLength();
        }
        table.Actions.Add(action);
        foreach (SelectionFilterAction filterAction in profile.Filters().ToActions())
        {
            table.Actions.Add(filterAction);
        }
        // The last action added is the filter action; with two actions on the table it is saved as
        // ActiveAction 1.
        table.ActiveAction = table.LastAction;
        string path = Path.Combine(folder, "TestProject.mtc");
        project.SaveFile(path);

        Assert.Equal(path, project.FilePath);
        Assert.Same(table, action.Table);
        // The saved XML nests Module, Group and Table, and the table is named after the source
        // file without its folder.
        XElement saved = XDocument.Load(path).Root.Element("Module").Element("Group").Element("Table");
        Assert.Equal(new[] { "in.csv", "1" }, new[] { saved.Attribute("Name").Value, saved.Attribute("ActiveAction").Value });
        XElement import = saved.Element("ImportDelimitedTextAction");
        Assert.Equal(profile.Settings().Source().FileName, import.Element("InputFileDefinition").Attribute("FileName").Value);
        Assert.Equal("80", import.Element("MetaColumns").Element("MetaColumn").Attribute("Width").Value);
        // The separator was never set on the import settings, so the comma is saved.
        Assert.Equal("Comma", import.Element("Separator").Attribute("Type").Value);
        Assert.Equal("Rome", saved.Element("SelectionFilterAction").Element("Value").Attribute("Text").Value);
        Assert.Single(saved.Elements("SelectionFilterAction"));
    }
}
