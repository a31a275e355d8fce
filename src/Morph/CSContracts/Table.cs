using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts
{
    /// <summary>
    /// A table of a project: its actions, in order, and the one that is active.
    /// </summary>
    internal sealed class Table
    {
        public Table(string name)
        {
            Name = name;
            Actions = new ActionCollection(this);
        }

        public string Name { get; private set; }

        public ActionCollection Actions { get; private set; }

        public ActionBase ActiveAction { get; set; }

        public ActionBase LastAction
        {
            get { return Actions.LastOrDefault(); }
        }

        public XElement Save(string name)
        {
            return new XElement(name,
                new XAttribute("Name", Name),
                new XAttribute("ActiveAction", Actions.IndexOf(ActiveAction)),
                Actions.Select(action => action.Save(action.GetType().Name)));
        }
    }

    /// <summary>
    /// The actions of a table; an action added here belongs to the table.
    /// </summary>
    internal sealed class ActionCollection : Collection<ActionBase>
    {
        private readonly Table table;

        public ActionCollection(Table table)
        {
            this.table = table;
        }

        protected override void InsertItem(int index, ActionBase item)
        {
            item.Table = table;
            base.InsertItem(index, item);
        }
    }
}
