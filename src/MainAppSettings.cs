/*
 * Holds two settings types. ProfileCollection parses an XML string with an MRUFiles root, loads
 * each MRUListItem child into an UpdateInfo, and picks the entry whose Is64Bit text matches the
 * running process. ViewSettings keeps a name and a maximum length in two XML attributes. Save
 * writes the same attribute names that Read expects, so a saved element reads back unchanged.
 */
using Morph.CSContracts;
using Morph.CSContracts.Util;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

internal sealed class ProfileCollection : Collection<UpdateInfo>
{
    public ProfileCollection(string fileContents)
    {
        XElement xElement = XDocument.Parse(fileContents)
            .Element(XName.Get("MRUFiles"));
        this.Clear();
        foreach (XElement element in xElement.Elements(XName.Get("MRUListItem")))
        {
            UpdateInfo item = new UpdateInfo();
            item.Load(element);
            this.Add(item);
        }
    }

    public UpdateInfo FindForArchitecture()
    {
        // A 64-bit process compares with "1" and a 32-bit one with "0". SingleOrDefault returns
        // null when nothing matches and throws when more than one entry does.
        string compare = System.Environment.Is64BitProcess ? "1" : "0";
        return this.SingleOrDefault(c => c.Is64Bit == compare);
    }
}

internal sealed class ViewSettings : IXmlPersistable
{
    private string mName = string.Empty;
    private int mMaxLength = 80;

    public ViewSettings()
    {
    }

    public ViewSettings(string name)
    {
        SetName(name);
    }

    public string GetName()
    {
        return mName;
    }
    public void SetName(string value)
    {
        mName = value;
    }

    public int GetMaxLength()
    {
        return mMaxLength;
    }
    public void SetMaxLength(int value)
    {
        mMaxLength = value;
    }

    public void Read(XElement xElement)
    {
        SetName(XmlUtil.GetXAttributeValue(xElement, "commandargs", true, false));

        // A missing attribute gives 80, the same value the field starts with.
        SetMaxLength(XmlUtil.GetXAttributeIntValue(xElement, "toolbarbuttonsize", 80));
    }

    public XElement Save(string xElementName)
    {
        XElement xElement = new XElement(xElementName);

        xElement.Add(new XAttribute("commandargs", GetName()), new XAttribute("toolbarbuttonsize", GetMaxLength()));

        return xElement;
    }

    public ViewSettings Clone()
    {
        // A shallow copy; the only fields are a string and an int, so the clone shares nothing
        // that can be changed in place.
        return (ViewSettings)this.MemberwiseClone();
    }
}
