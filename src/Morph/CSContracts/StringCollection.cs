using System.Collections.Generic;
using System.Xml.Linq;

namespace Morph.CSContracts
{
    /// <summary>
    /// A list of strings that is saved as one XML element with an Item child per string.
    /// </summary>
    internal sealed class StringCollection : List<string>, IXmlPersistable
    {
        public void Read(XElement element)
        {
            Clear();
            foreach (XElement item in element.Elements("Item"))
            {
                Add(item.Value);
            }
        }

        public XElement Save(string name)
        {
            XElement element = new XElement(name);
            foreach (string value in this)
            {
                element.Add(new XElement("Item", value));
            }
            return element;
        }

        public StringCollection Clone()
        {
            StringCollection copy = new StringCollection();
            copy.AddRange(this);
            return copy;
        }
    }
}
