using System;
using System.Windows;

/// <summary>
/// What the update check reads from the program.
/// </summary>
abstract partial class UpdateCheckerBase
{
    /// <summary>
    /// The settings of the check: its mode, when it last ran, the version to skip.
    /// </summary>
    protected abstract UpdateSettings VersionDetails { get; }

    /// <summary>
    /// The address of the update feed; the program's version is appended to it.
    /// </summary>
    protected abstract string UpdateCheckUrl { get; }

    /// <summary>
    /// The window the update dialog belongs to.
    /// </summary>
    protected abstract Window MainApplicationWindow { get; }
}

/// <summary>
/// The program's update check: the settings are those of the configuration, which is saved after
/// each check. The feed is the vendor's, unless the environment variable CSVIEWER_UPDATE_URL names
/// another address.
/// </summary>
internal sealed class UpdateChecker : UpdateCheckerBase
{
    private readonly Window window;

    public UpdateChecker(Window window)
    {
        this.window = window;
    }

    protected override UpdateSettings VersionDetails
    {
        get { return AppStartup.GetConfiguration().CheckUpdatesConfiguration; }
    }

    protected override string UpdateCheckUrl
    {
        get { return Environment.GetEnvironmentVariable("CSVIEWER_UPDATE_URL") ?? "https://www.vendor.example/update/"; }
    }

    protected override Window MainApplicationWindow
    {
        get { return window; }
    }

    protected override void OnCheckFinished()
    {
        AppStartup.SaveConfiguration();
    }
}
