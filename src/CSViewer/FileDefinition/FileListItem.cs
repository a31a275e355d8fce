/*
 * Describes a file for display: it splits the path into name and extension and precomputes size
 * and modification-time strings when those are known. The single-argument constructor leaves path,
 * size and dates at their defaults and keeps the display strings empty.
 */
using System;
using Morph.CSContracts.Util;

namespace CSViewer.FileDefinition
{
    /// <summary>
    /// File entry with display strings for size and modification time.
    /// </summary>
    internal class FileListItem
    {
        public string FilePath { get; private set; } = string.Empty;
        public string FileName { get; private set; } = string.Empty;
        public string Extension { get; private set; } = string.Empty;

        public long Size { get; private set; }
        public string SizeStr { get; private set; } = string.Empty;

        public DateTime Modified { get; private set; }
        public string ModifiedStr { get; private set; } = string.Empty;

        public string FileNameWithExtension
        {
            get
            {
                // Concatenating works because GetExtension keeps the leading dot, for example
                // "report" and ".csv" give "report.csv".
                return FileName + Extension;
            }
        }

        public FileListItem(string filePath, long size, DateTime modified)
        {
            FilePath = filePath;
            FileName = System.IO.Path.GetFileNameWithoutExtension(filePath);
            Extension = System.IO.Path.GetExtension(filePath);
            Size = size;
            Modified = modified;

            SizeStr = ContractsUtil.FormatSizeInBytes(size);
            // Uses the current culture's default date and time format.
            ModifiedStr = Modified.ToString();
        }

        public FileListItem(string fileName)
        {
            // Only the name is split here; FilePath stays empty and Size and Modified stay zero
            // and default.
            FileName = System.IO.Path.GetFileNameWithoutExtension(fileName);
            Extension = System.IO.Path.GetExtension(fileName);
        }
    }
}
