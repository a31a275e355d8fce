using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts;

/// <summary>
/// The settings of a view's columns, one ViewSettings per column.
/// </summary>
internal sealed class ColumnSettings : List<ViewSettings>, IXmlPersistable
{
    public void Read(XElement element)
    {
        Clear();
        foreach (XElement column in element.Elements("Column"))
        {
            ViewSettings settings = new ViewSettings();
            settings.Read(column);
            Add(settings);
        }
    }

    public XElement Save(string name)
    {
        return new XElement(name, this.Select(column => column.Save("Column")));
    }

    public ColumnSettings Clone()
    {
        ColumnSettings columns = new ColumnSettings();
        columns.AddRange(this.Select(column => column.Clone()));
        return columns;
    }

    /// <summary>
    /// The settings of the column of this name, or null.
    /// </summary>
    public ViewSettings Find(string name)
    {
        return this.FirstOrDefault(column => column.GetName() == name);
    }
}
