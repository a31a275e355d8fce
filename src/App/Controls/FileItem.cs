namespace App.Controls
{
    /// <summary>
    /// The source opened in the load-file dialog, with the settings it is read with.
    /// </summary>
    internal sealed class FileItem
    {
        public FileItem(ImportProfile profile)
        {
            Profile = profile;
        }

        public ImportProfile Profile { get; private set; }

        /// <summary>
        /// The file or files to read.
        /// </summary>
        public InputFileSettings Source
        {
            get { return Profile.Settings().Source(); }
        }
    }
}
