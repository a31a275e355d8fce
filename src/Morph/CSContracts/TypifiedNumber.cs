namespace Morph.CSContracts
{
    /// <summary>
    /// A whole number setting of an action.
    /// </summary>
    internal sealed class TypifiedNumber
    {
        public TypifiedNumber(int value)
        {
            Value = value;
        }

        public int Value { get; private set; }
    }

    /// <summary>
    /// A file or folder path setting of an action.
    /// </summary>
    internal sealed class TypifiedPath
    {
        public TypifiedPath(string path, bool isFolder)
        {
            Path = path;
            IsFolder = isFolder;
        }

        public string Path { get; private set; }

        public bool IsFolder { get; private set; }
    }
}
