using System;
using System.Windows;

/// <summary>
/// The program: it sets up the application's resources and handlers, opens the main window (with
/// the file or folder given, if any) once the application runs, and saves the configuration when it ends.
/// </summary>
internal sealed class Program : Application
{
    [STAThread]
    public static int Main(string[] args)
    {
        Program app = new Program();
        app.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("pack://application:,,,/CSViewer;component/Themes/Resources.xaml") });
        AppStartup.RegisterGlobalHandlers();
        app.Startup += (sender, e) => AppStartup.Launch(args.Length > 0 ? args[0] : null);
        int exitCode = app.Run();
        AppStartup.Shutdown();
        return AppStartup.GetHasFatalError() ? 1 : exitCode;
    }
}
