/*
 * Application-level helpers around the viewer's main window. AppStartup keeps process-wide state
 * (main window, configuration, recent-file store, UI state and fatal-error flag) and registers the
 * global exception handlers. GetMainWindow and GetConfiguration return null until Launch has run,
 * and Shutdown saves the configuration again. ProjectExporter turns the current import profile
 * into a project file and opens it with the program found in the registry. ColumnWidthSync copies
 * column widths between a list box and a stored integer list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using System.Windows.Media;
using System.Windows.Threading;
using Morph.CSContracts;
using App.Controls;

#region Class

internal static class ProjectExporter
{
  #region Methods

  public static bool CanExport(ImportProfile profile)
  {
    // Export needs a profile whose source is not empty; a MultipleSearch source always counts as
    // non-empty.
    return profile != null && !profile.Settings().Source().IsEmpty();
  }

  public static void ExportProject(ImportProfile profile)
  {
    if (!CanExport(profile))
    {
      return;
    }

    // When no program is registered to open the result, the tutorials page opens instead and
    // nothing is written.
    if (String.IsNullOrEmpty(AppStartup.GetRegisteredPath()))
    {
      AppStartup.OpenTutorials();
      return;
    }

    try
    {
      Mouse.OverrideCursor = Cursors.Wait;

      // Test-Projekt erzeugen
      Project project = new Project();
      Table table = new Table(profile.SourceFileName());
      // The table goes into the first group of the project's default module.
      project.DefaultModule.Groups[0].ModelObjects.Add(table);

      // ImportCsv Aktion
      ImportDelimitedTextAction action = profile.Settings().ToImportAction();

      // Zeilen durchgehen um berechnete Dest-Spalten zu erzeugen
      foreach (ViewSettings column in profile.Columns())
      {
        // One meta column is requested per profile column. Item1 of the returned tuple can be
        // null, in which case no width is set.
        var requested = action.MetaColumns.RequestNew(column.GetName());

        if (requested.Item1 != null)
        {
          requested.Item1.Width = column.GetMaxLength();
        }
      }

      // CSV Aktion zufügen
      table.Actions.Add(action);

      // Filter Aktionen zufügen
      IEnumerable<SelectionFilterAction> selectionFilterActions =
        profile.Filters().ToActions();

      // Filter actions are appended after the import action and keep the profile's order.
      foreach (SelectionFilterAction selectionFilterAction in selectionFilterActions)
      {
        table.Actions.Add(selectionFilterAction);
      }

      // Aktive Aktion
      table.ActiveAction = table.LastAction;

      // Test-Projekt speichern
      {
        // Every export writes to the same path in the logs folder.
        string filePath = Path.Combine(
          AppStartup.GetLogsFolder(), "TestProject.mtc");
        // CreateDirectory does nothing when the folder already exists.
        Directory.CreateDirectory(AppStartup.GetLogsFolder());

        project.SaveFile(filePath);

        // Test-Projekt öffnen
        ProcessLauncher.Start(
          AppStartup.GetRegisteredPath(), filePath);

        // The wait cursor is cleared both here and in the catch block, since there is no finally.
        Mouse.OverrideCursor = null;
      }
    }
    catch (Exception ex)
    {
      Mouse.OverrideCursor = null;
      // Any failure while building, saving or launching is shown with its message, attached to the
      // main window.
      MessageDialogs.ShowError("Konnte nicht exportiert werden.\n" + ex.Message, AppStartup.GetMainWindow());
    }
  }

  #endregion
}

internal static class ColumnWidthSync
{
  #region Methods

  public static void ApplyColumnWidths(ItemListBox listBox, DelimitedIntList columnWidths)
  {
    // FIX für einen Absturz, aber der Sinn erschließt sich mir nicht
    if (CollectionUtil.IsListNullOrEmpty(columnWidths.GetValues()))
    {
      return;
    }

    // Widths map to columns by index. Stored widths beyond the list box's column count are
    // ignored, and non-positive widths become 100. Example: widths 120, 0, 80, 50 on three columns
    // give 120, 100, 80.
    for (int i = 0; i <= columnWidths.GetValues().Count - 1; i++)
    {
      if (i > listBox.Columns().Count - 1)
      {
        break;
      }

      if (columnWidths.GetValues()[i] <= 0)
      {
        listBox.Columns()[i].SetWidth(100);
        continue;
      }

      listBox.Columns()[i].SetWidth(columnWidths.GetValues()[i]);
    }
  }

  /// <summary>
  /// An empty list box leaves the stored widths untouched so they are not wiped. Otherwise the list
  /// is cleared and refilled with one width per column, cast to int, in column order.
  /// </summary>
  public static void CaptureColumnWidths(ItemListBox listBox, DelimitedIntList columnWidths)
  {
    if (listBox.Columns().Count == 0)
    {
      return;
    }

    columnWidths.GetValues().Clear();

    for (int i = 0; i <= listBox.Columns().Count - 1; i++)
    {
      columnWidths.GetValues().Add((int) listBox.Columns()[i].GetWidth());
    }
  }

  #endregion
}

internal static class AppStartup
{
  #region Fields

  private static MainWindow             mainWindow;
  private static bool                   hasFatalError = false;
  private static CSViewer.Configuration configuration;
  /// <summary>
  /// Created when the type loads and pointed at the cache folder in Launch.
  /// </summary>
  private static RecentFileList         sessionStore = new RecentFileList();
  private static UiState                uiState = new UiState();

  #endregion

  #region Methods

  public static MainWindow GetMainWindow()
  {
    return mainWindow;
  }

  private static void SetMainWindow(MainWindow value)
  {
    mainWindow = value;
  }

  public static RecentFileList GetSessionStore()
  {
    return sessionStore;
  }

  private static void SetSessionStore(RecentFileList value)
  {
    sessionStore = value;
  }

  public static bool GetHasFatalError()
  {
    return hasFatalError;
  }

  private static void SetHasFatalError(bool value)
  {
    hasFatalError = value;
  }

  public static UiState GetUiState()
  {
    return uiState;
  }

  private static void SetUiState(UiState value)
  {
    uiState = value;
  }

  /// <summary>
  /// Catches exceptions from any thread and from the UI dispatcher, and gives owned dialogs an
  /// error reporter and an icon. It also makes WPF format values in the current culture instead of
  /// its default en-US, and TextBlocks default to Tahoma.
  /// </summary>
  public static void RegisterGlobalHandlers()
  {
    AppDomain.CurrentDomain.UnhandledException +=
      new UnhandledExceptionEventHandler(OnUnhandledException);
    Application.Current.DispatcherUnhandledException +=
      new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(OnDispatcherUnhandledException);

    OwnedDialogWindow.SetErrorHandler(new Action<Exception, string>(ReportError));
    OwnedDialogWindow.SetWindowIcon(GetAppIcon());

    FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
                                                       new FrameworkPropertyMetadata(
                                                         XmlLanguage.GetLanguage(
                                                           System.Globalization.CultureInfo
                                                             .CurrentCulture.IetfLanguageTag)));
    // Final Font
    System.Windows.Controls.TextBlock.FontFamilyProperty.OverrideMetadata(
      typeof(System.Windows.Controls.TextBlock),
      new FrameworkPropertyMetadata(new FontFamily("Tahoma")));
  }

  /// <summary>
  /// Folders are created first, because the recent-file store is pointed at the cache folder and
  /// the configuration is read from the data folder. The window is registered as dialog parent
  /// before it is shown. A path argument is opened as a folder or as a file, depending on
  /// FileSystemUtil.IsDirectoryPath.
  /// </summary>
  public static void Launch(string path)
  {
    EnsureFolders();

    GetSessionStore().ChangeFolder(GetCacheFolder());

    AppStartup.LoadConfiguration();

    SetMainWindow(new MainWindow());
    OwnedDialogWindow.SetParentWindow(AppStartup.GetMainWindow());
    DialogHost.SetWindow(AppStartup.GetMainWindow());
    AppStartup.GetMainWindow().Show();

    if (!string.IsNullOrEmpty(path))
    {
      AppStartup.GetMainWindow().LoadCsPageIfNotDuplicated(
        path, FileSystemUtil.IsDirectoryPath(path));
    }
  }

  public static void Shutdown()
  {
    AppStartup.SaveConfiguration();
  }

  public static ImageSource GetAppIcon()
  {
    return ImageLoader.Load(@"Bilder\Icon.ico");
  }

  private static void EnsureFolders()
  {
    if (!Directory.Exists(GetDataFolder()))
    {
      Directory.CreateDirectory(GetDataFolder());
    }

    if (!Directory.Exists(GetCacheFolder()))
    {
      Directory.CreateDirectory(GetCacheFolder());
    }
  }

  public static string GetDataFolder()
  {
    return Path.Combine(
      Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Morph",
      "Viewer");
  }

  /// <summary>
  /// The cache folder lies inside the data folder, so EnsureFolders creates the data folder first.
  /// </summary>
  public static string GetCacheFolder()
  {
    return Path.Combine(
      Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Morph",
      "Viewer", "Config");
  }

  /// <summary>
  /// The file name is the product name with a .cnf extension, placed in the data folder.
  /// </summary>
  public static string GetConfigPath()
  {
    return Path.Combine(
      GetDataFolder(), WpfUtil.GetApplicationProductName() + ".cnf");
  }

  public static CSViewer.Configuration GetConfiguration()
  {
    return configuration;
  }

  private static void SetConfiguration(CSViewer.Configuration value)
  {
    configuration = value;
  }

  /// <summary>
  /// A fresh configuration is set before reading, so after a failed read GetConfiguration returns
  /// that new object, not the previous one or null. The error is shown, not rethrown.
  /// </summary>
  public static void LoadConfiguration()
  {
    try
    {
      AppStartup.SetConfiguration(new CSViewer.Configuration());
      GetConfiguration().Read(GetConfigPath());
    }
    catch (Exception ex)
    {
      ReportError(ex, "Konnte Konfiguration nicht laden.");
    }
  }

  public static void SaveConfiguration()
  {
    try
    {
      GetConfiguration().Save(
        GetConfigPath());
    }
    catch (Exception ex)
    {
      ReportError(ex, "Konnte Konfiguration nicht speichern.");
    }
  }

  /// <summary>
  /// Errors off the UI thread cannot be recovered, so the app records a fatal error and ends with
  /// exit code 1. The dialog and the shutdown run on the dispatcher thread.
  /// </summary>
  private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs args)
  {
    var exception = (Exception)args.ExceptionObject;

    // Invoke blocks the failing thread until the dialog is closed and shutdown is requested. Exit
    // code 1 marks the abnormal end.
    System.Windows.Application.Current.Dispatcher.Invoke(() =>
    {
      Mouse.OverrideCursor = null;
      ErrorDialog.ShowError(exception, null, null);
      SetHasFatalError(true);
      System.Windows.Application.Current.Shutdown(1);
    });
  }

  private static void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs args)
  {
    // Restore the mouse cursor
    Mouse.OverrideCursor = null;

    // Marking the exception handled stops WPF's default crash, so the error dialog can be shown.
    // The app still closes afterwards, with the default exit code.
    args.Handled = true;

    ErrorDialog.ShowError(args.Exception, null, null);

    SetHasFatalError(true);

    // Close the application
    if (System.Windows.Application.Current != null)
    {
      System.Windows.Application.Current.Shutdown();
    }
  }

  /// <summary>
  /// Any exception while building or showing the message is swallowed, so reporting an error never
  /// throws to the caller.
  /// </summary>
  public static void ReportError(Exception exception, string additionalMessage)
  {
    try
    {
      string message = "Fehler: " + exception.Message;

      if (!String.IsNullOrEmpty(additionalMessage))
      {
        message += Environment.NewLine + additionalMessage;
      }

      MessageDialogs.ShowError(message);
    }
    catch
    {
    }
  }

  public static string GetAppDataRoot()
  {
    return Path.Combine(
      Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Morph");
  }

  public static string GetLogsFolder()
  {
    return Path.Combine(GetAppDataRoot(), "Logs");
  }

  public static string GetRegisteredPath()
  {
    // Reads the default value of a shell open command key under HKEY_CLASSES_ROOT. It is the empty
    // string when that value is missing and null when the key itself is absent; callers test the
    // result with IsNullOrEmpty.
    return (string)Microsoft.Win32.Registry.GetValue("HKEY_CLASSES_ROOT\\MorphClipbrd\\Shell\\Open\\Command", "", string.Empty);
  }

  public static void OpenHelp()
  {
    OpenUrl("https://www.vendor.example/help");
  }

  public static void OpenReleaseNotes()
  {
    // The short application version is appended to select the release notes page.
    OpenUrl("https://www.vendor.example/releasenotes/" + WpfUtil.GetApplicationVersionStringShort());
  }

  public static void OpenWebsite()
  {
    OpenUrl("https://www.vendor.example/");
  }

  public static void OpenSupportPage()
  {
    OpenUrl("https://www.vendor.example/support");
  }

  public static void OpenTutorials()
  {
    OpenUrl("https://www.vendor.example/tutorials");
  }

  /// <summary>
  /// Passes the URL to ProcessLauncher with no arguments.
  /// </summary>
  public static void OpenUrl(string url)
  {
    ProcessLauncher.Start(url, null);
  }

  #endregion
}

#endregion
