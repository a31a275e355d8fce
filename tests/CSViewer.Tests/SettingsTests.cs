using System.Collections.Generic;
using System.Xml.Linq;
using Xunit;

public class SettingsTests
{
    [Fact]
    public void ColumnWidthsAreWrittenAndReadBackThroughTheirXml()
    {
        XElement root = new XElement("Columns");
        DelimitedIntList widths = new DelimitedIntList("Widths");
        widths.SetValuesArray(new[] { 120, 80, 7 });
        widths.WriteTo(root);
        Assert.Equal("120`p05e337`80`p05e337`7", root.Element("Widths").Value);

        DelimitedIntList read = new DelimitedIntList("Widths");
        read.SetValues(new List<int> { 1 });
        read.ReadFrom(root);
        Assert.Equal(new[] { 120, 80, 7 }, read.GetValuesArray());

        // An empty list writes nothing and reads back empty.
        new DelimitedIntList("Empty").WriteTo(root);
        Assert.Null(root.Element("Empty"));
        read.SetName("Empty");
        read.ReadFrom(root);
        Assert.Empty(read.GetValues());
    }
}
