using System.Xml.Linq;

namespace Morph.CSContracts
{
    /// <summary>
    /// A step of a table: an import, a filter. Saved with the project.
    /// </summary>
    internal abstract class ActionBase
    {
        /// <summary>
        /// The table the action was added to.
        /// </summary>
        public Table Table { get; internal set; }

        public abstract XElement Save(string name);
    }
}
