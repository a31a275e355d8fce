/*
 * Describes how a delimited text file is parsed: the source files, separator, encoding, decimal
 * separator, line counts, quoting and header options, and which columns to load. Read and Save map
 * each value to a child element or a short attribute of one XML element. Clone copies the values,
 * and ToImportAction turns them into an ImportDelimitedTextAction. The column name list matters
 * only when LoadAllColumns is false; only then is it written, read back and handed to the action.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using System.Xml.Linq;

internal sealed class ImportSettings : IXmlPersistable
{
    private Morph.CSContracts.DecimalSeparator numberSeparator;
    private int skipLines;
    private int maxLines;
    private bool showParsingErrors;
    private bool ignoreQuoting;
    private bool addColumnsForExtraValues;
    private bool columnsDontHaveHeaders;

    private InputFileSettings source = new();
    private TextSeparator separator = new();
    private TextEncoding encoding = new();
    /// <summary>
    /// True on a new instance, though Read falls back to false when the lac attribute is missing.
    /// </summary>
    private bool loadAllColumns = true;
    /// <summary>
    /// Non-null on a new instance, so Clone can copy it even when it is unused.
    /// </summary>
    private Morph.CSContracts.StringCollection columnNames = new();

    public ImportSettings()
    {

    }

    public InputFileSettings Source()
    {
        return this.source;
    }
    public void Source(InputFileSettings value)
    {
        this.source = value;
    }

    public Morph.CSContracts.Actions.TextSeparator Separator()
    {
        return this.separator;
    }
    public void Separator(Morph.CSContracts.Actions.TextSeparator value)
    {
        this.separator = value;
    }

    public Morph.CSContracts.Actions.TextEncoding Encoding()
    {
        return this.encoding;
    }
    public void Encoding(Morph.CSContracts.Actions.TextEncoding value)
    {
        this.encoding = value;
    }

    public Morph.CSContracts.DecimalSeparator NumberSeparator()
    {
        return this.numberSeparator;
    }
    public void NumberSeparator(Morph.CSContracts.DecimalSeparator value)
    {
        this.numberSeparator = value;
    }

    public int SkipLines()
    {
        return this.skipLines;
    }
    public void SkipLines(int value)
    {
        this.skipLines = value;
    }

    public int MaxLines()
    {
        return this.maxLines;
    }
    public void MaxLines(int value)
    {
        this.maxLines = value;
    }

    public bool ShowParsingErrors()
    {
        return this.showParsingErrors;
    }
    public void ShowParsingErrors(bool value)
    {
        this.showParsingErrors = value;
    }

    public bool IgnoreQuoting()
    {
        return this.ignoreQuoting;
    }
    public void IgnoreQuoting(bool value)
    {
        this.ignoreQuoting = value;
    }

    public bool AddColumnsForExtraValues()
    {
        return this.addColumnsForExtraValues;
    }
    public void AddColumnsForExtraValues(bool value)
    {
        this.addColumnsForExtraValues = value;
    }

    public bool ColumnsDontHaveHeaders()
    {
        return this.columnsDontHaveHeaders;
    }
    public void ColumnsDontHaveHeaders(bool value)
    {
        this.columnsDontHaveHeaders = value;
    }

    public bool LoadAllColumns()
    {
        return this.loadAllColumns;
    }
    public void LoadAllColumns(bool value)
    {
        this.loadAllColumns = value;
    }

    public Morph.CSContracts.StringCollection ColumnNames()
    {
        return this.columnNames;
    }
    public void ColumnNames(Morph.CSContracts.StringCollection value)
    {
        this.columnNames = value;
    }

    public void Read(System.Xml.Linq.XElement element)
    {
        // Child objects are read in place. Missing attributes fall back to defaults: 0 for ln and
        // mln, true for sp, and false for the other flags.
        this.Source().Read(element.Element("FileDefinition"));
        this.SkipLines(XmlUtil.GetXAttributeIntValue(element, "ln", 0));
        this.MaxLines(XmlUtil.GetXAttributeIntValue(element, "mln", 0));
        this.Separator().Read(element.Element("Separator"));
        this.Encoding().Read(element.Element("Encoding"));
        // A missing decs attribute falls back to the enum's default value.
        this.NumberSeparator(XmlUtil.GetXAttributeEnumValue(element, "decs", default(Morph.CSContracts.DecimalSeparator)));
        this.ShowParsingErrors(XmlUtil.GetXAttributeBoolValue(element, "sp", true));
        this.IgnoreQuoting(XmlUtil.GetXAttributeBoolValue(element, "ptmh", false));
        this.AddColumnsForExtraValues(XmlUtil.GetXAttributeBoolValue(element, "acrvmhv", false));
        this.ColumnsDontHaveHeaders(XmlUtil.GetXAttributeBoolValue(element, "cdhh", false));
        this.LoadAllColumns(XmlUtil.GetXAttributeBoolValue(element, "lac", false));
        // A stored name list is skipped when lac is true, so the collection keeps whatever it
        // already held.
        if (!this.LoadAllColumns() && element.Element("ColumnNames") is not null)
        {
            this.ColumnNames().Read(element.Element("ColumnNames"));
        }
    }

    public System.Xml.Linq.XElement Save(string name)
    {
        // Each attribute key here must match the one Read uses; renaming a key on only one side
        // loses that value when the settings are loaded again.
        var element = new System.Xml.Linq.XElement(name,
            this.Source().Save("FileDefinition"),
            new System.Xml.Linq.XAttribute("ln", this.SkipLines()),
            new System.Xml.Linq.XAttribute("mln", this.MaxLines()),
            this.Separator().Save("Separator"),
            this.Encoding().Save("Encoding"),
            new System.Xml.Linq.XAttribute("decs", this.NumberSeparator()),
            new System.Xml.Linq.XAttribute("sp", this.ShowParsingErrors()),
            new System.Xml.Linq.XAttribute("ptmh", this.IgnoreQuoting()),
            new System.Xml.Linq.XAttribute("acrvmhv", this.AddColumnsForExtraValues()),
            new System.Xml.Linq.XAttribute("cdhh", this.ColumnsDontHaveHeaders()),
            new System.Xml.Linq.XAttribute("lac", this.LoadAllColumns()));

        // Mirrors Read: the names are stored only when not all columns are loaded.
        if (!this.LoadAllColumns())
        {
            element.Add(this.ColumnNames().Save("ColumnNames"));
        }

        return element;
    }

    /// <summary>
    /// Child objects are cloned, while the enum, numbers and flags are copied by value, so changing
    /// the copy's children does not affect this instance.
    /// </summary>
    public ImportSettings Clone()
    {
        var copy = new ImportSettings();


        copy.Source(this.Source().Clone());

        copy.Separator(this.Separator().Clone());
        copy.Encoding(this.Encoding().Clone());
        copy.NumberSeparator(this.NumberSeparator());
        copy.SkipLines(this.SkipLines());
        copy.MaxLines(this.MaxLines());
        copy.ShowParsingErrors(this.ShowParsingErrors());
        copy.IgnoreQuoting(this.IgnoreQuoting());
        copy.AddColumnsForExtraValues(this.AddColumnsForExtraValues());
        copy.ColumnsDontHaveHeaders(this.ColumnsDontHaveHeaders());
        copy.LoadAllColumns(this.LoadAllColumns());
        // The name list is cloned even when LoadAllColumns is true, so switching it off on the
        // copy later brings back the same names.
        copy.ColumnNames(this.ColumnNames().Clone());

        return copy;
    }

    public static string RootNodeName()
    {
        return "Morph.CSViewer.defaultDsViewSetupPreviewText.mvs";
    }


    public static string ActionName()
    {
        return "Morph.CSViewer.customDsViewSetupDornenoPreviewText.mvs";
    }

    public static string ActionTitle()
    {
        return "Morph.CSViewer.customDsViewSetupBarCodesPreviewText.mvs";
    }

    public ImportDelimitedTextAction ToImportAction()
    {
        // The action is created first because the source conversion receives it as an argument.
        var action = new ImportDelimitedTextAction();

        action.InputFileDefinition = this.Source().ToInputFileDefinition(action);

        // The line counts are wrapped in TypifiedNumber to fit the action's properties.
        action.SkipLines = new TypifiedNumber(this.SkipLines());
        action.MaxLines = new TypifiedNumber(this.MaxLines());
        action.Separator = this.Separator();
        action.Encoding = this.Encoding();
        action.DecimalSeparator = this.NumberSeparator();
        action.ShowParsingErrors = this.ShowParsingErrors();
        action.IgnoreQuoting = this.IgnoreQuoting();
        action.AddColumnsWhenRowsHaveMoreValuesThanHeaders = this.AddColumnsForExtraValues();
        action.ColumnsDontHaveHeaders = this.ColumnsDontHaveHeaders();
        action.LoadAllColumns = this.LoadAllColumns();

        // ColumnNames stays unset on the action when all columns are loaded.
        if (!this.LoadAllColumns())
        {
            action.ColumnNames = this.ColumnNames();
        }
        return action;
    }
}
