using System.Xml.Linq;

namespace Morph.CSContracts
{
    /// <summary>
    /// An object that reads its settings from an XML element and saves them to a new one.
    /// </summary>
    internal interface IXmlPersistable
    {
        void Read(XElement element);

        XElement Save(string name);
    }
}
