/*
 * Tests column profiling: value counts per column, selections that filter the dataset's rows, and
 * statistics of a column along with the selections they drive. A field view lists its column's
 * values with counts over the rows the other views let through. Select only changes a view's
 * pending selection; Apply passes it on to the filtered dataset and recounts the other views. Each
 * test writes its text to one temporary file, which Dispose deletes.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Morph.Filters;
using Morph.FSContracts;
using Morph.FSContracts.Profiling.Domain;
using Morph.FSContracts.Profiling.Views;
using Xunit;

public class ProfilingTests : IDisposable
{
    private readonly string path = Path.GetTempFileName();

    public void Dispose()
    {
        File.Delete(path);
    }

    private Dataset Load(string text)
    {
        File.WriteAllText(path, text);
        ImportSettings settings = new ImportSettings();
        settings.Source().FileName = path;
        return ImportTests.Read(settings);
    }

    private static string[] Lines(ProfileFieldView view)
    {
        // One "text=count" string per line of the view, in the view's current order.
        return Enumerable.Range(0, view.Length).Select(i => view.GetLine(i).Value.Text + "=" + view.GetLine(i).Count).ToArray();
    }

    private static string[] Column(IDataset dataset, int column)
    {
        return Enumerable.Range(0, dataset.Length).Select(row => dataset[column, row].Text).ToArray();
    }

    [Fact]
    public void SelectingValuesOfColumnsFiltersTheRowsAndRecountsTheOtherColumns()
    {
        ImportProfile profile = new ImportProfile();
        // Loading the dataset into the profile also gives it a column setting for each field, as
        // the names asserted below show.
        profile.LoadedDataset(Load("City,Kind\nRome,a\nOslo,b\nRome,b\nLima,a\nRome,a\n"));
        ProfileDatasetView datasetView = profile.ProfileView();
        ProfileFieldView city = datasetView.CreateProfileFieldView(0, CancellationToken.None);
        ProfileFieldView kind = datasetView.CreateProfileFieldView(1, CancellationToken.None);
        int updates = 0;
        datasetView.ProfileFieldViewCountsUpdated += (sender, e) => updates++;
        // Before any sort, the lines follow the data: Rome three times, then Oslo and Lima once
        // each.
        Assert.Equal(new[] { "Rome=3", "Oslo=1", "Lima=1" }, Lines(city));
        Assert.Equal(new[] { "City", "Kind" }, profile.Columns().Select(column => column.GetName()));

        kind.Select(SelectionMode.NewRow(1, true), CancellationToken.None);
        Assert.True(kind.HasChanges());
        // Apply returns true because the rows change, and the counts-updated event is raised
        // twice.
        Assert.True(datasetView.Apply(kind, CancellationToken.None));
        Assert.Equal(2, updates);
        Assert.Equal(new[] { "Oslo", "Rome" }, Column(datasetView.FilteredDataset, 0));
        // City is recounted over the two b rows, and Lima stays as a line with count 0; kind's
        // counts are unchanged.
        Assert.Equal(new[] { "Rome=1", "Oslo=1", "Lima=0" }, Lines(city));
        Assert.Equal(new[] { "a=3", "b=2" }, Lines(kind));
        // After Apply, kind has no pending changes.
        Assert.False(kind.HasChanges());

        // A second view narrows further; the first one's counts leave out only its own selection.
        city.Select(SelectionMode.Possible, CancellationToken.None);
        // Together these two steps leave only Oslo selected in city, as the check after Revert
        // shows.
        city.Select(SelectionMode.NewRow(0, false), CancellationToken.None);
        Assert.True(datasetView.Apply(city, CancellationToken.None));
        Assert.Equal(new[] { "Oslo" }, Column(datasetView.FilteredDataset, 0));
        // Kind is recounted over the single Oslo row: a=0, b=1.
        Assert.Equal(new[] { "a=0", "b=1" }, Lines(kind));
        // Applying again with nothing new returns false.
        Assert.False(datasetView.Apply(city, CancellationToken.None));
        Assert.Equal(6, updates);

        // UnselectAll only changes the pending selection; Revert brings back the applied one, Oslo
        // alone.
        city.Select(SelectionMode.UnselectAll, CancellationToken.None);
        Assert.True(city.HasChanges());
        city.Revert();
        Assert.Equal(new[] { false, true, false }, Enumerable.Range(0, 3).Select(city.IsSelected));

        // The filter keeps lines whose text contains O regardless of case, so Rome stays through
        // its o while Lima goes; an empty filter shows every line again.
        city.Filter("O", CancellationToken.None);
        Assert.Equal(new[] { "Rome=1", "Oslo=1" }, Lines(city));
        city.Filter("", CancellationToken.None);
        // Sorting city by value ascending gives Lima, Oslo, Rome; sorting kind by count descending
        // puts b=1 before a=0.
        city.Sort(new SortSetting(SortField.Value, SortOrder.Asc), CancellationToken.None);
        Assert.Equal(new[] { "Lima=0", "Oslo=1", "Rome=1" }, Lines(city));
        kind.Sort(new SortSetting(SortField.Count, SortOrder.Desc), CancellationToken.None);
        Assert.Equal(new[] { "b=1", "a=0" }, Lines(kind));

        // A cell clicked in the filtered grid unselects its value; removing every view lets all rows through.
        datasetView.Select(DatasetSelectionMode.NewUnselect(0, 0));
        // With Oslo unselected, city has no selected value left, and the filtered rows are the two
        // b rows, Oslo and Rome.
        Assert.True(datasetView.Apply(city, CancellationToken.None));
        Assert.Equal(new[] { "Oslo", "Rome" }, Column(datasetView.FilteredDataset, 0));
        // Removing every view returns true and brings back all five rows.
        Assert.True(datasetView.RemoveAllProfileFieldViews(CancellationToken.None));
        Assert.Equal(5, datasetView.FilteredDataset.Length);
    }

    [Fact]
    public void ColumnStatisticsAreWorkedOutAndSelectTheirValues()
    {
        Dataset dataset = Load("V,W\n1,x\n2.5,w\n2.5,x\nabc,w\n,w\nxy,w\n");
        // The calculator works in the background after Start; the test waits up to ten seconds for
        // ProfileCalculated before reading the column's profile.
        FullTableProfileCalculator calculator = new FullTableProfileCalculator(dataset, TimeSpan.Zero);
        ManualResetEventSlim done = new ManualResetEventSlim();
        calculator.ProfileCalculated += (sender, e) => done.Set();
        calculator.Start(CancellationToken.None);
        Assert.True(done.Wait(10000));

        ColumnProfile profile = dataset.Fields[0].Column.Profile.Value;
        // The metadata item takes its counts from the profile; Calculate then works out derived
        // values such as NumPercentage and AllUnique.
        TableMetadataItem item = new TableMetadataItem("V")
        {
            Count = dataset.Fields[0].Column.Length, UniqueCount = profile.UniqueCount, NullCount = profile.NullCount,
            NumCount = profile.NumCount, IntegerCount = profile.IntegerCount
        };
        item.Calculate();
        // V holds 1, 2.5, 2.5, abc, an empty value and xy: UniqueCount 4 counts 1, 2.5, abc and xy
        // without the empty one, and MaxCount 2 is the count of 2.5.
        Assert.Equal(4, profile.UniqueCount);
        Assert.Equal(2, profile.MaxCount);
        Assert.Equal(new[] { 2, 3, 1, 2, 1 }, new[] { profile.TextCount, profile.NumCount, profile.IntegerCount, profile.NonIntegerCount, profile.NullCount });
        // The three numbers sum to 1+2.5+2.5=6, so the average is 2; text lengths run from xy (2)
        // to abc (3).
        Assert.Equal(new[] { 1m, 2.5m, 6m, 2m }, new[] { profile.MinNumber, profile.MaxNumber, profile.NumSum, profile.NumAvg });
        Assert.Equal(new[] { 2, 3 }, new[] { profile.MinTextLength, profile.MaxTextLength });
        // Three numbers among six cells give 0.5; AllUnique comes out as empty text here.
        Assert.Equal(0.5, item.NumPercentage);
        Assert.Equal(string.Empty, item.AllUnique);

        ProfileDatasetView datasetView = new ProfileDatasetView(dataset);
        ProfileFieldView view = datasetView.CreateProfileFieldView(0, CancellationToken.None);
        // Another view lets only the rows with x through; the statistics still count the whole column.
        ProfileFieldView other = datasetView.CreateProfileFieldView(1, CancellationToken.None);
        other.Select(SelectionMode.NewRow(0, true), CancellationToken.None);
        Assert.True(datasetView.Apply(other, CancellationToken.None));
        Func<TableMetadataSelection, TableMetadataSelectionMode, string[]> select = (selection, mode) =>
        {
            view.Select(SelectionMode.NewTableMetadataSelection(selection, mode), CancellationToken.None);
            return Enumerable.Range(0, view.Length).Where(view.IsSelected).Select(i => view.GetLine(i).Value.Text).ToArray();
        };
        // Inverted selects exactly the lines Direct leaves out, listed in the order the values
        // first appear.
        Assert.Equal(new[] { "2.5" }, select(TableMetadataSelection.MaxNumber, TableMetadataSelectionMode.Direct));
        Assert.Equal(new[] { "1", "abc", "", "xy" }, select(TableMetadataSelection.MaxNumber, TableMetadataSelectionMode.Inverted));
        // MinTxtLength selects xy, the shortest text value.
        Assert.Equal(new[] { "xy" }, select(TableMetadataSelection.MinTxtLength, TableMetadataSelectionMode.Direct));
        // AllUnique selects 2.5, the only value that occurs more than once.
        Assert.Equal(new[] { "2.5" }, select(TableMetadataSelection.AllUnique, TableMetadataSelectionMode.Direct));
        // Distinct selects the values that occur once: 1, abc, the empty value and xy.
        Assert.Equal(new[] { "1", "abc", "", "xy" }, select(TableMetadataSelection.Distinct, TableMetadataSelectionMode.Direct));
        // Empty selects only the empty value.
        Assert.Equal(new[] { "" }, select(TableMetadataSelection.Empty, TableMetadataSelectionMode.Direct));
    }
}
