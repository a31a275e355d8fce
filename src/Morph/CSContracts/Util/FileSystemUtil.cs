using System.Diagnostics;
using System.IO;

namespace Morph.CSContracts.Util
{
    internal static class FileSystemUtil
    {
        public static bool IsDirectoryPath(string path)
        {
            return Directory.Exists(path);
        }

        /// <summary>
        /// Whether the path is a network path (\\server\share).
        /// </summary>
        public static bool PathIsUNC(string path)
        {
            return path != null && path.StartsWith(@"\\");
        }
    }

    internal static class ProcessLauncher
    {
        /// <summary>
        /// Opens the file, program or address as the shell does; a start that fails is reported.
        /// </summary>
        public static void Start(string fileName, string arguments)
        {
            try
            {
                Process.Start(new ProcessStartInfo(fileName, arguments ?? string.Empty) { UseShellExecute = true });
            }
            catch (System.Exception ex)
            {
                AppStartup.ReportError(ex, null);
            }
        }
    }
}
