using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts
{
    /// <summary>
    /// A project of the data tool: modules of groups of tables, saved as one XML file.
    /// </summary>
    internal sealed class Project
    {
        public Project()
        {
            DefaultModule = new ProjectModule();
        }

        public ProjectModule DefaultModule { get; private set; }

        /// <summary>
        /// The file the project was last saved to.
        /// </summary>
        public string FilePath { get; private set; }

        public void SaveFile(string path)
        {
            new XDocument(new XElement("Project", DefaultModule.Save("Module"))).Save(path);
            FilePath = path;
        }
    }

    internal sealed class ProjectModule
    {
        public List<ModelGroup> Groups { get; private set; } = new List<ModelGroup> { new ModelGroup() };

        public XElement Save(string name)
        {
            return new XElement(name, Groups.Select(group => group.Save("Group")));
        }
    }

    internal sealed class ModelGroup
    {
        public List<Table> ModelObjects { get; private set; } = new List<Table>();

        public XElement Save(string name)
        {
            return new XElement(name, ModelObjects.Select(table => table.Save("Table")));
        }
    }
}
