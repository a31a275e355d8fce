/*
 * Holds a list of integers and moves it to and from one XML child element whose text is the
 * numbers joined by a separator string. The element name comes from the constructor. ReadFrom
 * replaces the list with what it parses. WriteTo appends a new element only when the list has
 * items, so an empty list round-trips as an absent element.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Util;

internal sealed class DelimitedIntList
{
    /// <summary>
    /// Both ReadFrom and WriteTo use this separator, so changing it between a write and a read
    /// makes the stored text parse differently.
    /// </summary>
    private string mSeparator = "`p05e337`";
    private string mElementName = string.Empty;
    private List<int> mValues = new List<int>();

    public DelimitedIntList(string elementName)
    {
        SetName(elementName);
    }

    public string GetSeparator()
    {
        return mSeparator;
    }
    public void SetSeparator(string value)
    {
        mSeparator = value;
    }

    public string GetName()
    {
        return mElementName;
    }
    public void SetName(string value)
    {
        mElementName = value;
    }

    /// <summary>
    /// Returns the live list, so a caller that adds to it or clears it changes this object
    /// directly.
    /// </summary>
    public List<int> GetValues()
    {
        return mValues;
    }
    public void SetValues(List<int> value)
    {
        mValues = value;
    }

    public int[] GetValuesArray()
    {
        return this.GetValues().ToArray();
    }
    public void SetValuesArray(int[] value)
    {
        // A null array becomes a new empty list, and any other array is copied, so later edits to
        // the caller's array do not reach this object.
        if (value != null)
        {
            SetValues(new List<int>(value));
        }
        else
        {
            SetValues(new List<int>());
        }
    }

    public void ReadFrom(XElement root)
    {
        // Clearing first means a missing or empty element leaves the list empty rather than
        // keeping the old values.
        GetValues().Clear();

        string text = XmlUtil.GetXElementValue(root, GetName(), string.Empty);
        if (!string.IsNullOrEmpty(text))
        {
            // Empty pieces are dropped: with ";" as the separator, the text "1;;2;" gives 1 and 2.
            // A piece that is not an integer makes Convert.ToInt32 throw.
            string[] parts = text.Split(new string[] { GetSeparator() }, System.StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i <= parts.Length - 1; i++)
            {
                GetValues().Add(System.Convert.ToInt32(parts[i]));
            }
        }
    }

    public void WriteTo(XElement root)
    {
        // Nothing is written for a null or empty list; ReadFrom later finds no element and yields
        // an empty list.
        if (CollectionUtil.IsListNullOrEmpty(GetValues()))
        {
            return;
        }

        string text = string.Join(GetSeparator(), GetValues().Select(c => c.ToString()));
        root.Add(new XElement(GetName(), text));
    }
}
