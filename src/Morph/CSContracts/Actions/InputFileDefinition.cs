using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// The files an import reads: one file, files picked in a folder, or the files a search in a
    /// folder finds.
    /// </summary>
    internal sealed class InputFileDefinition
    {
        public InputFileDefinition(ImportDelimitedTextAction action)
        {
            Action = action;
        }

        public ImportDelimitedTextAction Action { get; private set; }

        public SelectionMode2 Mode { get; set; }

        public TypifiedPath FileName { get; set; }

        public TypifiedPath FolderPath { get; set; }

        public StringCollection FileNames { get; set; } = new StringCollection();

        public string SearchString { get; set; } = string.Empty;

        public string SearchExtension { get; set; } = string.Empty;

        public TextMatchMode SearchMode { get; set; }

        /// <summary>
        /// Whether the dataset gets a column with the file of each row.
        /// </summary>
        public bool IncludeFilePaths { get; set; }

        public XElement Save(string name)
        {
            return new XElement(name,
                new XAttribute("Mode", Mode),
                FileName == null ? null : new XAttribute("FileName", FileName.Path),
                FolderPath == null ? null : new XAttribute("FolderPath", FolderPath.Path),
                FileNames.Save("FileNames"),
                new XAttribute("SearchString", SearchString),
                new XAttribute("SearchExtension", SearchExtension),
                new XAttribute("SearchMode", SearchMode),
                new XAttribute("IncludeFilePaths", IncludeFilePaths));
        }

        /// <summary>
        /// The paths of the files to read; a search reads the folder, by InputFileSettings' rules.
        /// </summary>
        public List<string> GetFilePaths()
        {
            switch (Mode)
            {
                case SelectionMode2.Single:
                    return new List<string> { FileName.Path };
                case SelectionMode2.MultipleSelect:
                    return FileNames.Select(name => Path.Combine(FolderPath.Path, name)).ToList();
                default:
                    return InputFileSettings.ListMatchingFiles(FolderPath.Path, SearchString, SearchExtension, SearchMode);
            }
        }
    }
}
