using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace Morph.CSContracts.Util
{
    internal static class WinFormsUtil
    {
        /// <summary>
        /// Puts the text on the clipboard, trying again after delay milliseconds while another
        /// program holds it, at most retries times.
        /// </summary>
        public static void CopyToClipboard(string text, int retries, int delay)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    Clipboard.SetText(text);
                    return;
                }
                catch (COMException) when (attempt < retries)
                {
                    Thread.Sleep(delay);
                }
            }
        }
    }
}
