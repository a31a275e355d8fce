/*
 * Tests an import profile: saving its import settings, filters, column settings and export
 * settings to a file and loading them back, deciding whether another input is the same source, and
 * keeping recent sources as files in a folder. The recent list orders its entries by file write
 * time, so the loop sleeps between adds to give each entry a distinct time.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.FSContracts;
using Xunit;

public class ImportProfileTests
{
    [Fact]
    public void AFilesSettingsAreSavedToAFileAndReadBack()
    {
        ImportProfile profile = new ImportProfile();
        profile.Settings().Source().FileName = "/data/a.csv";
        profile.Settings().Separator().SeparatorType = TextSeparatorType.Semicolon;
        profile.Settings().Encoding().EncodingType = TextEncodingType.CodePage;
        profile.Settings().Encoding().CodePage = 850;
        profile.Settings().SkipLines(2);
        // The values include a single space and a CRLF value, so whitespace and line breaks must
        // survive the round trip.
        Filter filter = new Filter() { ColumnName = "City", Width = 150, SortColumn = FilterSortColumn.Count, SortOrder = SortOrderWithNone.Desc };
        filter.Values.Add(Cell.Parse("Rome", DecimalSeparator.Dot));
        filter.Values.Add(Cell.Parse(" ", DecimalSeparator.Dot));
        filter.Values.Add(Cell.Parse("a\r\nb", DecimalSeparator.Dot));
        profile.Filters().Add(filter);
        ViewSettings column = new ViewSettings("City");
        column.SetMaxLength(12);
        profile.Columns().Add(column);
        // Export with an argument sets the export settings; called without one, as below, it reads
        // them.
        profile.Export(new ExportSettings() { FileName = "out.csv" });

        string path = Path.GetTempFileName();
        // Saving a clone rather than the profile also checks that Clone carries every part
        // asserted below.
        profile.Clone().SaveFile(path);
        ImportProfile read = new ImportProfile();
        read.LoadFile(path);
        File.Delete(path);

        Assert.Equal("/data/a.csv", read.Settings().Source().FileName);
        // SourceFileName is the path without its folder.
        Assert.Equal("a.csv", read.SourceFileName());
        Assert.Equal(TextSeparatorType.Semicolon, read.Settings().Separator().SeparatorType);
        Assert.Equal(850, read.Settings().Encoding().CodePage);
        Assert.Equal(2, read.Settings().SkipLines());
        Filter readFilter = read.Filters().Single();
        Assert.Equal(new object[] { "City", 150, FilterSortColumn.Count, SortOrderWithNone.Desc },
            new object[] { readFilter.ColumnName, readFilter.Width, readFilter.SortColumn, readFilter.SortOrder });
        // The values are compared as sets, so their order after loading does not matter.
        Assert.True(filter.Values.SetEquals(readFilter.Values));
        Assert.Equal(12, read.Columns().Find("City").GetMaxLength());
        Assert.Equal("out.csv", read.Export().FileName);
        // The loaded filter, which has values, becomes one selection action for its column.
        Assert.Equal("City", read.Filters().ToActions().Single().ColumnName);
    }

    [Fact]
    public void TheSameSourceIsTheSameFileOrTheSameFilesOfAFolder()
    {
        ImportProfile profile = new ImportProfile();
        profile.Settings().Source().FileName = "/data/a.csv";
        InputFileSettings other = new InputFileSettings() { FileName = "/data/a.csv" };
        // For a single file, the same source means the same path.
        Assert.True(profile.IsSameSource(other));
        other.FileName = "/data/b.csv";
        Assert.False(profile.IsSameSource(other));
        // SourceDirectory is the folder of the single file.
        Assert.Equal("/data", profile.SourceDirectory());

        InputFileSettings source = profile.Settings().Source();
        source.SetMode(SelectionMode2.MultipleSelect);
        source.SetFolderPath("/data");
        source.GetFileNames().AddRange(new[] { "a.csv", "b.csv" });
        // A clone with its file list reversed is still the same source, since only which files of
        // the folder are chosen counts; removing a.csv makes it another source.
        other = source.Clone();
        other.GetFileNames().Reverse();
        Assert.True(profile.IsSameSource(other));
        other.GetFileNames().Remove("a.csv");
        Assert.False(profile.IsSameSource(other));
    }

    [Fact]
    public void TheRecentFilesKeepTheFiveLatestSourcesWithTheirSettingsAndFilters()
    {
        string folder = Directory.CreateTempSubdirectory("csviewer").FullName;
        RecentFileList recent = new RecentFileList();
        recent.ChangeFolder(folder);
        // Seven sources are added, each with its own file name and filter column.
        for (int i = 0; i < 7; i++)
        {
            ImportProfile profile = new ImportProfile();
            profile.Settings().Source().FileName = "/data/" + i + ".csv";
            profile.Settings().Separator().SeparatorType = TextSeparatorType.Tab;
            profile.Filters().Add(new Filter() { ColumnName = "City" + i });
            recent.AddOrUpdate(profile);
            // Entries are ordered by the time their file was written.
            Thread.Sleep(20);
        }

        // A new list reading the same folder finds the saved entries; it still answers after the
        // folder is deleted, so ChangeFolder has already read them.
        RecentFileList read = new RecentFileList();
        read.ChangeFolder(folder);
        Directory.Delete(folder, true);
        // Newest first, 6 down to 2: of seven sources only five are kept, and 0 and 1 are dropped.
        Assert.Equal(new[] { "6.csv", "5.csv", "4.csv", "3.csv", "2.csv" }, read.GetEntries().Select(entry => entry.SourceFileName()));
        // Each entry keeps its whole profile, separator and filters included.
        ImportProfile opened = read.GetEntries()[0].Profile();
        Assert.Equal(TextSeparatorType.Tab, opened.Settings().Separator().SeparatorType);
        Assert.Equal("City6", opened.Filters().Single().ColumnName);
    }
}
