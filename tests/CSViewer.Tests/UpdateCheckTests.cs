/*
 * Starts a local feed server script, fetches its feed through the program's web helper, and checks
 * that the parsed entry reports the version passed to the server and counts as newer than the app.
 */
using System;
using System.Diagnostics;
using System.IO;
using Morph.CSContracts.Util;
using Xunit;

public class UpdateCheckTests
{
    [Fact]
    public void TheUpdateCheckReadsTheFeedOfTheServer()
    {
        string root = AppContext.BaseDirectory;
        // Walks up from the test output folder, one parent at a time, until it finds a folder that
        // holds stubs.
        while (!Directory.Exists(Path.Combine(root, "stubs")))
        {
            root = Path.GetDirectoryName(root);
        }
        ProcessStartInfo start = new ProcessStartInfo("python3") { RedirectStandardOutput = true };
        start.ArgumentList.Add(Path.Combine(root, "stubs", "update-feed", "server.py"));
        start.ArgumentList.Add("0");
        start.ArgumentList.Add("1.4.2");
        using (Process server = Process.Start(start))
        {
            try
            {
                // The check appends the program's version to the address.
                string feed = HelperUtil.GetWebString(server.StandardOutput.ReadLine() + WpfUtil.GetApplicationVersionStringShort());
                UpdateInfo info = new ProfileCollection(feed).FindForArchitecture();
                Assert.Equal("1.4.2", info.FormatVersion());
                Assert.True(info.IsNewerThanApp());
                Assert.True(info.IsNewerMinor());
            }
            finally
            {
                // This runs in finally, so the server process stops even when an assertion fails.
                server.Kill();
            }
        }
    }
}
