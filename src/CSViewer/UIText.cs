/*
 * Holds the program's fixed strings as constants. UIText has words shown to the user, and
 * UIResources has keys that must equal resource keys, so each text or key is spelt in one place.
 */
namespace CSViewer
{
    /// <summary>
    /// Texts of the user interface.
    /// </summary>
    internal static class UIText
    {
        public const string OpenFileForAudit = "OpenFileForAudit";
        public const string SearchFiles = "Search files";
        public const string PreviewByExtension = "Preview by extension";
        public const string PreviewByFolderType = "Preview by folder type";
        public const string File = "file(s)";
        /// <summary>
        /// Starts with a space, so it is joined onto other text rather than shown alone.
        /// </summary>
        public const string InFilesWithFileType = " with the file type";
        /// <summary>
        /// The extension entry that stands for any extension.
        /// </summary>
        public const string All = "*";
        public const string FileDoesNotExist = "The file does not exist.";
        /// <summary>
        /// Used by the load-file preview when the source's search yields no path at all.
        /// </summary>
        public const string NoFileMatches = "No file matches the search.";
        public const string AuditErrorMessage = "The file could not be opened.";
        public const string SkipVersion = "Skip this version";
        public const string GetUpdate = "Get the update";
        /// <summary>
        /// Holds three choices in one string, separated by semicolons.
        /// </summary>
        public const string UpdateModes = "Install bug fixes automatically;Install new versions automatically;Check manually";
        public const string Close = "Close";
        public const string NoAlert = "The update information could not be read.";
        public const string InvalidAlert = "No update is available.";
        public const string RowActionToolTip = "Remove";
    }

    /// <summary>
    /// Keys of the resources the user interface looks up.
    /// </summary>
    internal static class UIResources
    {
        /// <summary>
        /// A resource looked up by one of these keys is found only if the application's resources
        /// define a resource with that exact key.
        /// </summary>
        public const string ActiveLabelBrush = "ActiveLabelBrush";
        public const string InactiveLabelBrush = "InactiveLabelBrush";
        public const string HighlightedRowBrush = "HighlightedRowBrush";
        public const string NormalRowBrush = "NormalRowBrush";
        public const string RowTextBrush = "RowTextBrush";
        public const string RowActionImage = "RowActionImage";
    }
}
