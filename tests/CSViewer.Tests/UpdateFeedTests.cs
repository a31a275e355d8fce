using Xunit;

public class UpdateFeedTests
{
    private static string Item(string is64Bit, int major, int minor, int build)
    {
        return "<MRUListItem><MajorVersion>" + major + "</MajorVersion><MinorVersion>" + minor + "</MinorVersion><Build>" + build +
            "</Build><ReleaseDate>2026-11-30</ReleaseDate><Note>one</Note><Note>two</Note><Is64Bit>" + is64Bit + "</Is64Bit></MRUListItem>";
    }

    private static UpdateInfo Find(string items)
    {
        return new ProfileCollection("<MRUFiles>" + items + "</MRUFiles>").FindForArchitecture();
    }

    [Fact]
    public void TheFeedEntryOfThisArchitectureIsComparedWithTheProgramVersion()
    {
        // The program is 1.3.0; the test process is 64-bit.
        UpdateInfo info = Find(Item("0", 9, 0, 0) + Item("1", 1, 3, 1));
        Assert.Equal("1.3.1", info.FormatVersion());
        Assert.Equal(new[] { "one", "two" }, info.Tags());
        Assert.Equal(new System.DateTime(2026, 11, 30), info.ReleaseDate());
        Assert.True(info.IsNewerThanApp());
        Assert.False(info.IsNewerMinor());

        Assert.True(Find(Item("1", 1, 4, 0)).IsNewerMinor());
        Assert.True(Find(Item("1", 1, 3, 0)).MatchesAppVersion());
        Assert.False(Find(Item("1", 1, 2, 9)).IsNewerThanApp());
        Assert.Null(Find(Item("0", 2, 0, 0)));
    }
}
