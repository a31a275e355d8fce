/*
 * Checks that export settings come back unchanged after a save and read, and that a property
 * change with no old value still prints a readable description.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Xunit;

public class SettingsTests
{
    [Fact]
    public void ExportSettingsAreSavedAndReadBack()
    {
        ExportSettings settings = new ExportSettings() { FileName = "out.csv" };
        // Separator and encoding are changed through the objects their getters return, and the
        // read-back assertions below depend on those changes reaching Save.
        settings.GetTextSeparator().SeparatorType = TextSeparatorType.Custom;
        settings.GetTextSeparator().CustomSeparator = "3B 09";
        settings.SetDecimalSeparator(DecimalSeparator.Comma);
        settings.GetTextEncoding().EncodingType = TextEncodingType.Unicode;
        settings.SetWriteBom(true);
        settings.SetWrapTextMode(WrapTextMode.FixedWidth);
        settings.SetTrimValues(true);

        ExportSettings read = new ExportSettings();
        // Save takes a profile name, and its result feeds Read on a new instance, so each value
        // asserted below must come back through that saved form.
        read.Read(settings.Save("DsProfile"));
        Assert.Equal("out.csv", read.FileName);
        Assert.Equal(";\t", read.GetTextSeparator().GetSeparatorString());
        Assert.Equal(DecimalSeparator.Comma, read.GetDecimalSeparator());
        Assert.Equal(TextEncodingType.Unicode, read.GetTextEncoding().EncodingType);
        Assert.True(read.GetWriteBom());
        Assert.Equal(WrapTextMode.FixedWidth, read.GetWrapTextMode());
        Assert.True(read.GetTrimValues());

        // An encoding without a byte-order mark saves no BOM flag, and reading keeps the current one.
        settings.GetTextEncoding().EncodingType = TextEncodingType.ASCII;
        read.SetWriteBom(false);
        read.Read(settings.Clone().Save("DsProfile"));
        Assert.False(read.GetWriteBom());
        Assert.Equal(TextEncodingType.ASCII, read.GetTextEncoding().EncodingType);
    }

    [Fact]
    public void APropertyChangeWithNoValueStillDescribesItself()
    {
        PropertyChange change = new PropertyChange(new ExportSettings(), "FileName", null, "out.csv");
        // The null old value prints as empty text, which leaves two spaces between the colon and
        // the arrow.
        Assert.Equal("FileName:  -> out.csv", change.ToString());
    }
}
