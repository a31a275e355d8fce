using System.IO;
using System.Windows;
using Microsoft.Win32;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// The system's open and save dialogs; each gives the chosen path, or an empty string.
    /// </summary>
    internal static class FileDialogs
    {
        public static string ShowSaveDialog(string filter, string title, string defaultExtension, string fileName, bool overwritePrompt, Window owner)
        {
            return Show(new SaveFileDialog() { OverwritePrompt = overwritePrompt }, filter, title, defaultExtension, fileName, owner);
        }

        public static string ShowOpenDialog(string filter, string title, string defaultExtension, string fileName, bool checkFileExists, Window owner)
        {
            return Show(new OpenFileDialog() { CheckFileExists = checkFileExists }, filter, title, defaultExtension, fileName, owner);
        }

        private static string Show(FileDialog dialog, string filter, string title, string defaultExtension, string fileName, Window owner)
        {
            // A filter whose parts do not come in pairs would make the dialog throw.
            dialog.Filter = string.IsNullOrEmpty(filter) || filter.Split('|').Length % 2 == 0 ? filter : "All files (*.*)|*.*";
            dialog.Title = title;
            dialog.DefaultExt = defaultExtension;
            dialog.FileName = Path.GetFileName(fileName);
            dialog.InitialDirectory = string.IsNullOrEmpty(fileName) ? string.Empty : Path.GetDirectoryName(fileName);
            return (owner == null ? dialog.ShowDialog() : dialog.ShowDialog(owner)) == true ? dialog.FileName : string.Empty;
        }
    }

    internal static class PathResolver
    {
        /// <summary>
        /// The path relative to the folder of the base file: base "C:\proj\doc.xml" and
        /// "C:\proj\data\in.csv" give "data\in.csv". With no base the path stays as it is.
        /// </summary>
        public static string GetRelativePath(string path, string baseFile)
        {
            return string.IsNullOrEmpty(baseFile) ? path : Path.GetRelativePath(Path.GetDirectoryName(baseFile), path);
        }
    }
}
