/*
 * Checks the text built for copying chosen columns of a read dataset: a header line, then one line
 * per row, with the columns in the order of the indexes given.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

public class ClipboardTests
{
    [Fact]
    public void CopiedColumnsAreTabSeparatedWithTheirHeader()
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, "A,B,C\n1,\"tab\there\",x\n2,\"say \"\"hi\"\"\",y\n3,\"two\nlines\",z\n");
        ImportSettings settings = new ImportSettings();
        settings.Source().FileName = path;
        Morph.FSContracts.Dataset dataset = ImportTests.Read(settings);
        File.Delete(path);

        // Indexes 2,1 put C before B; lines end in CRLF with none after the last, and values
        // holding a tab, a quote or a line break are quoted, with quotes doubled.
        Assert.Equal("C\tB\r\nx\t\"tab\there\"\r\ny\t\"say \"\"hi\"\"\"\r\nz\t\"two\nlines\"",
            ClipboardHelper.BuildColumnsText(dataset, new List<int> { 2, 1 }));
    }
}
