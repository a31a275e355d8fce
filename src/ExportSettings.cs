using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

/// <summary>
/// Represents the settings used for writing a delimited text file.
/// </summary>
internal sealed class ExportSettings : IXmlPersistable
{
    #region Private Declarations

    private string fileName = string.Empty;
    private TextSeparator textSeparator = new TextSeparator();
    private DecimalSeparator decimalSeparator;
    private TextEncoding textEncoding = new TextEncoding();
    private WrapTextMode wrapTextMode;
    private bool writeBom;
    private bool trimValues;
    #endregion

    #region Public Methods

    /// <summary>
    /// Gets or sets the file name.
    /// </summary>
    public string FileName
    {
        get => fileName;
        set => fileName = value;
    }

    /// <summary>
    /// Gets the text separator.
    /// </summary>
    public TextSeparator GetTextSeparator() => textSeparator;

    /// <summary>
    /// Sets the text separator.
    /// </summary>
    public void SetTextSeparator(TextSeparator value) => textSeparator = value;

    /// <summary>
    /// Gets the decimal separator.
    /// </summary>
    public DecimalSeparator GetDecimalSeparator() => decimalSeparator;

    /// <summary>
    /// Sets the decimal separator.
    /// </summary>
    public void SetDecimalSeparator(DecimalSeparator value) => decimalSeparator = value;

    /// <summary>
    /// Gets the text encoding.
    /// </summary>
    public TextEncoding GetTextEncoding() => textEncoding;

    /// <summary>
    /// Sets the text encoding.
    /// </summary>
    public void SetTextEncoding(TextEncoding value) => textEncoding = value;

    /// <summary>
    /// Gets the wrap text mode.
    /// </summary>
    public WrapTextMode GetWrapTextMode() => wrapTextMode;

    /// <summary>
    /// Sets the wrap text mode.
    /// </summary>
    public void SetWrapTextMode(WrapTextMode value) => wrapTextMode = value;

    /// <summary>
    /// Determines if the file should be encoded with a byte-order mark (or Unicode preamble).
    /// </summary>
    public bool GetWriteBom() => writeBom;

    /// <summary>
    /// Sets if the file should be encoded with a byte-order mark (or Unicode preamble).
    /// </summary>
    public void SetWriteBom(bool value) => writeBom = value;

    /// <summary>
    /// Gets if the values should be trimmed.
    /// </summary>
    public bool GetTrimValues() => trimValues;

    /// <summary>
    /// Sets if the values should be trimmed.
    /// </summary>
    public void SetTrimValues(bool value) => trimValues = value;

    #endregion

    #region IXmlPersistable

    /// <summary>
    /// Reads the settings from the XML element.
    /// </summary>
    public void Read(XElement element)
    {
        // The file name is read before the nested elements, so a missing text separator or
        // encoding element does not leave a stale name from an earlier read.
        FileName = XmlUtil.GetXAttributeValue(element, ResourceStrings.GetString(1641168427), true, false);
        // Reads into the existing separator instance rather than replacing it, so any caller
        // holding a reference sees the new values.
        GetTextSeparator().Read(element.Element(ResourceStrings.GetString(1641168440)));
        SetDecimalSeparator(XmlUtil.GetXAttributeEnumValue(element, ResourceStrings.GetString(1641168392), DecimalSeparator.Dot));
        GetTextEncoding().Read(element.Element(ResourceStrings.GetString(1641168481)));

        // The BOM flag is only read when the encoding can carry one; otherwise the current value
        // is kept, matching Save, which omits the attribute for such encodings.
        if (GetTextEncoding().CanWriteBom)
        {
            SetWriteBom(XmlUtil.GetXAttributeBoolValue(element, ResourceStrings.GetString(1641168502), false));
        }

        SetWrapTextMode(XmlUtil.GetXAttributeEnumValue(element, ResourceStrings.GetString(1641168451), WrapTextMode.Normal));
        SetTrimValues(XmlUtil.GetXAttributeBoolValue(element, ResourceStrings.GetString(1641168476), false));
    }

    /// <summary>
    /// Saves the settings to an XML element.
    /// </summary>
    public XElement Save(string name)
    {
        XElement element = new XElement(name);
        element.Add(
            new XAttribute(ResourceStrings.GetString(1641168427), FileName),
            GetTextSeparator().Save(ResourceStrings.GetString(1641168440)),
            new XAttribute(ResourceStrings.GetString(1641168392), GetDecimalSeparator()),
            GetTextEncoding().Save(ResourceStrings.GetString(1641168481)),
            new XAttribute(ResourceStrings.GetString(1641168451), GetWrapTextMode()),
            new XAttribute(ResourceStrings.GetString(1641168476), GetTrimValues()));
        // Written after the other attributes and only for encodings that can take a preamble, so
        // the attribute is absent rather than false for the rest.
        if (GetTextEncoding().CanWriteBom)
        {
            element.Add(new XAttribute(ResourceStrings.GetString(1641168502), GetWriteBom()));
        }
        return element;
    }

    /// <summary>
    /// Creates a copy of the settings.
    /// </summary>
    public ExportSettings Clone()
    {
        // Separator and encoding are cloned because they are mutable reference objects; the
        // remaining values are enums, booleans or an immutable string and can be assigned
        // directly.
        ExportSettings settings = new ExportSettings() { FileName = FileName };
        settings.SetTextSeparator(GetTextSeparator().Clone());
        settings.SetDecimalSeparator(GetDecimalSeparator());
        settings.SetTextEncoding(GetTextEncoding().Clone());
        settings.SetWrapTextMode(GetWrapTextMode());
        settings.SetWriteBom(GetWriteBom());
        settings.SetTrimValues(GetTrimValues());
        return settings;
    }

    #endregion

    #region Writing

    /// <summary>
    /// Writes the dataset to the file, a row of its column names first. Values that hold the
    /// separator, a quote or a line break are quoted; with FixedWidth every value is padded to the
    /// width of its column.
    /// </summary>
    public void WriteFile(IDataset dataset)
    {
        string separator = GetTextSeparator().GetSeparatorString();
        List<string[]> lines = new List<string[]> { dataset.Fields.Select(field => FormatValue(field.Name, separator)).ToArray() };
        for (int row = 0; row < dataset.Length; row++)
        {
            lines.Add(Enumerable.Range(0, dataset.Width).Select(column => FormatValue(FormatCell(dataset[column, row]), separator)).ToArray());
        }
        if (GetWrapTextMode() == WrapTextMode.FixedWidth)
        {
            int[] widths = Enumerable.Range(0, dataset.Width).Select(column => lines.Max(line => line[column].Length)).ToArray();
            lines = lines.Select(line => line.Select((value, column) => value.PadRight(widths[column])).ToArray()).ToList();
        }

        StringBuilder text = new StringBuilder();
        foreach (string[] line in lines)
        {
            text.Append(string.Join(separator, line)).Append("\r\n");
        }
        Encoding encoding = GetTextEncoding().GetEncoding();
        byte[] bom = GetWriteBom() && GetTextEncoding().CanWriteBom ? encoding.GetPreamble() : new byte[0];
        File.WriteAllBytes(FileName, bom.Concat(encoding.GetBytes(text.ToString())).ToArray());
    }

    /// <summary>
    /// A value keeps its text as read; a number, whose text holds no separator but the decimal one
    /// it was read with, gets the decimal separator of these settings.
    /// </summary>
    private string FormatCell(Cell cell)
    {
        if (cell.Type != CellType.Number)
        {
            return cell.Text;
        }
        return GetDecimalSeparator() == DecimalSeparator.Comma ? cell.Text.Replace(".", ",") : cell.Text.Replace(",", ".");
    }

    private string FormatValue(string value, string separator)
    {
        return StringUtil.QuoteIfNeeded(GetTrimValues() ? value.Trim() : value, separator);
    }

    #endregion

    #region Static Declarations

    /// <summary>
    /// Creates an instance of the settings using the information obtained from the import settings.
    /// </summary>
    /// <param name="source">The import settings.</param>
    public static ExportSettings FromSettingsSource(ImportSettings source)
    {
        // Only separator, decimal separator and encoding are carried over from the import
        // settings; file name, wrap mode, BOM and trimming keep their defaults.
        ExportSettings settings = new ExportSettings();
        settings.SetTextSeparator(source.Separator().Clone());
        settings.SetDecimalSeparator(source.NumberSeparator());
        settings.SetTextEncoding(source.Encoding().Clone());
        return settings;
    }

    #endregion
}
