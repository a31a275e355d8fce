using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using App.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.FSContracts;

/// <summary>
/// What to do when the selections of several columns changed at once.
/// </summary>
internal enum MultipleSortChoice
{
    Cancel,
    ApplyCurrent,
    ApplyAll
}

/// <summary>
/// The main window: a page for each loaded source, showing its data in a grid.
/// </summary>
internal sealed partial class MainWindow : Window, IUpdateChecker
{
    private const string SettingsFilter = "Viewer settings (*.xml)|*.xml|All files (*.*)|*.*";

    private readonly UpdateChecker updateChecker;

    public MainWindow()
    {
        InitializeComponent();
        updateChecker = new UpdateChecker(this);
        Icon = AppStartup.GetAppIcon();
        WindowLayout.Sync(this, AppStartup.GetConfiguration().MainWindowLocationAndSize, false);
        WindowState = AppStartup.GetConfiguration().MainWindowState == WindowState.Maximized ? WindowState.Maximized : WindowState.Normal;
        AppStartup.GetSessionStore().BindMenuItems(RecentFilesMenu.Items);
        AppStartup.GetSessionStore().AddMenuItemClickedHandler((sender, e) => LoadPage(e.Value.Item2.Profile()));
    }

    /// <summary>
    /// Opens a page for the file; for a folder, the files to read are chosen in it and the
    /// settings they are read with set first. A source that is open already has its page selected.
    /// </summary>
    public void LoadCsPageIfNotDuplicated(string path, bool isFolder)
    {
        ImportProfile profile = new ImportProfile();
        InputFileSettings source = profile.Settings().Source();
        if (!isFolder)
        {
            source.FileName = path;
            LoadPage(profile);
            return;
        }
        source.SetMode(SelectionMode2.MultipleSelect);
        source.SetFolderPath(path);
        if (SelectionDialog.ShowSelectionDialog(source, "csv;tsv;txt", this) && FileDialog.ShowFileDialog(new FileItem(profile), this, true, path))
        {
            LoadPage(profile);
        }
    }

    /// <summary>
    /// Asks whether to apply the changed selections of all columns (yes), of the current one
    /// only (no), or of none.
    /// </summary>
    public static MultipleSortChoice GetMultipleSortConfirmation(Window owner)
    {
        bool? all = MessageBoxUtil.YesNoCancelMessageBox("The selections of several columns have changed. Apply all of them?\n(No applies the current column only.)", null, owner);
        return all == null ? MultipleSortChoice.Cancel : all.Value ? MultipleSortChoice.ApplyAll : MultipleSortChoice.ApplyCurrent;
    }

    /// <summary>
    /// Runs the update check, at most once a day.
    /// </summary>
    public void CheckForUpdates()
    {
        updateChecker.CheckForUpdates();
    }

    /// <summary>
    /// Nothing to do: an update is fetched from the release notes that the update dialog opens.
    /// </summary>
    public void ApplyUpdate()
    {
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        CheckForUpdates();
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        AppStartup.GetConfiguration().MainWindowState = WindowState;
        WindowLayout.Sync(this, AppStartup.GetConfiguration().MainWindowLocationAndSize);
        base.OnClosing(e);
    }

    private ImportProfile GetCurrentProfile()
    {
        return (Pages.SelectedItem as TabItem)?.Tag as ImportProfile;
    }

    private async void LoadPage(ImportProfile profile)
    {
        TabItem page = Pages.Items.OfType<TabItem>().FirstOrDefault(item => ((ImportProfile)item.Tag).IsSameProfile(profile));
        if (page != null)
        {
            page.IsSelected = true;
            return;
        }

        Dataset dataset = await ReadDataset(profile);
        if (dataset == null)
        {
            return;
        }
        profile.LoadedDataset(dataset);
        profile.Dataset(dataset);
        AppStartup.GetSessionStore().AddOrUpdate(profile);

        page = new TabItem() { Header = profile.SourceFileName(), ToolTip = profile.Settings().Source().GetDisplayName(), Content = CreatePageContent(profile, dataset), Tag = profile };
        Pages.Items.Add(page);
        page.IsSelected = true;
    }

    /// <summary>
    /// The column cards above the grid of the rows they let through. A click on a column header
    /// adds its card, a double click on a cell selects (with Control unselects) its value; the
    /// cards and the column widths are kept in the page's settings, and those it had are shown again.
    /// Columns dragged from the grid onto the cards get cards; a card dragged onto the grid goes.
    /// </summary>
    private Grid CreatePageContent(ImportProfile profile, Dataset dataset)
    {
        DatasetGridControl grid = new DatasetGridControl();
        grid.SetColumnWidthProvider(name => profile.Columns().Find(name).GetMaxLength());
        grid.LoadDataset(dataset);
        ProfilingSidebarControl sidebar = new ProfilingSidebarControl();
        sidebar.SetSource(dataset, profile.ProfileView());
        sidebar.SetNoColumnsText("Click a column header to show its values here.");
        EventHandler saveFilters = (sender, e) =>
        {
            profile.Filters(sidebar.FilterCollection());
            AppStartup.GetSessionStore().AddOrUpdate(profile);
        };
        sidebar.FilteredDatasetUpdated += (sender, e) =>
        {
            profile.Dataset(e.Value);
            grid.LoadDataset(e.Value);
            saveFilters(sender, e);
        };
        sidebar.DatasetUpdated += saveFilters;
        sidebar.AddProfileColumnsChanged(saveFilters);
        sidebar.AddProfileColumnSortChanged(saveFilters);
        sidebar.AddProfileColumnWidthChanged(saveFilters);
        grid.Grid.SetOnColumnResized((column, width) =>
        {
            profile.Columns().Find(dataset.Fields[column].Name).SetMaxLength(width);
            AppStartup.GetSessionStore().AddOrUpdate(profile);
        });
        grid.Grid.SetOnHeaderClicked(column => sidebar.AddOrSelectColumnAndShowCounts(dataset.Fields[column].Name));
        grid.SetDoubleClickHandler(() =>
        {
            int row = grid.Grid.GetCursorRow();
            int column = grid.Grid.GetCursorColumn();
            if (row > -1 && column > -1)
            {
                sidebar.ToggleCellViewCellSelectionAndShowCounts(dataset.Fields[column].Name, row, column, Keyboard.Modifiers == ModifierKeys.Control);
            }
        });
        if (profile.Filters().Count > 0)
        {
            sidebar.ApplyFilterCollection(profile.Filters());
        }

        double height;
        Grid content = new Grid();
        content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(double.TryParse(AppStartup.GetConfiguration().FilterPanelHeight, NumberStyles.Float, CultureInfo.InvariantCulture, out height) ? height : 280) });
        content.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
        content.RowDefinitions.Add(new RowDefinition());
        GridSplitter splitter = new GridSplitter() { Height = 4, HorizontalAlignment = HorizontalAlignment.Stretch };
        DropTargetPanel dropTarget = new DropTargetPanel() { AllowDrop = true, Background = SystemColors.ControlBrush };
        WpfUtil.AddToGrid(sidebar, content, 0, 0);
        WpfUtil.AddToGrid(splitter, content, 0, 1);
        splitter.DragCompleted += (sender, e) => AppStartup.GetConfiguration().FilterPanelHeight = content.RowDefinitions[0].ActualHeight.ToString(CultureInfo.InvariantCulture);
        WpfUtil.AddToGrid(grid, content, 0, 2);
        WpfUtil.AddToGrid(dropTarget, content, 0, 2);
        sidebar.SetDropTarget(dropTarget);
        grid.Grid.SetAllowDrag(true);
        // A header click selects its column, which Copy the selected columns and the drag need.
        grid.IsSortingEnabled = true;
        return content;
    }

    private T GetCurrentPart<T>()
    {
        return (Pages.SelectedItem as TabItem)?.Content is Grid content ? content.Children.OfType<T>().FirstOrDefault() : default(T);
    }

    /// <summary>
    /// Reads the source off the UI thread, with a window that lists the files as they load when
    /// reading takes long; gives null when it is cancelled or nothing can be read.
    /// </summary>
    private async Task<Dataset> ReadDataset(ImportProfile profile)
    {
        ImportDelimitedTextAction action;
        List<FileLoadItem> items;
        try
        {
            action = profile.Settings().ToImportAction();
            items = action.InputFileDefinition.GetFilePaths().Select(path => new FileLoadItem(path)).ToList();
        }
        catch (Exception ex)
        {
            AppStartup.ReportError(ex, null);
            return null;
        }
        if (items.Count == 0)
        {
            MessageDialogs.ShowError(CSViewer.UIText.NoFileMatches, this);
            return null;
        }

        CancellationTokenSource cancellation = profile.CreateCancellation();
        ProgressWindow progress = new ProgressWindow(items, cancellation, this);
        progress.StartTimer(500);
        try
        {
            Dataset dataset = await Task.Run(() => action.ReadDataset(items, cancellation.Token));
            if (items.Any(item => item.IsFailed))
            {
                // The window stays, so that the files that failed can be seen.
                progress.ResetCancelButton();
                progress.RetryShowTimer();
            }
            else
            {
                progress.ForceClose();
            }
            return items.All(item => item.IsFailed) ? null : dataset;
        }
        catch (OperationCanceledException)
        {
            progress.ForceClose();
            return null;
        }
    }

    private void OnFileMenuOpened(object sender, RoutedEventArgs e)
    {
        WpfUtil.EnableControls(GetCurrentProfile() != null, ExportCsvMenuItem, SaveSettingsMenuItem);
        WpfUtil.EnableControls(ProjectExporter.CanExport(GetCurrentProfile()), ExportProjectMenuItem);
    }

    private void OnViewMenuOpened(object sender, RoutedEventArgs e)
    {
        WpfUtil.EnableControls(GetCurrentProfile() != null, StatisticsMenuItem);
        WpfUtil.EnableControls(GetCurrentProfile() != null && ClipboardHelper.CanCopySelectedColumn(GetCurrentPart<DatasetGridControl>().Grid), CopyColumnsMenuItem);
    }

    private void OnCopyColumnsClick(object sender, RoutedEventArgs e)
    {
        ClipboardHelper.CopyColumnsAsync(GetCurrentProfile().Dataset(), GetCurrentPart<DatasetGridControl>().GetSelectedIndices().ToList());
    }

    /// <summary>
    /// Shows the figures of the page's columns; the columns checked there get cards, and a
    /// statistic double-clicked selects its values in the column's card.
    /// </summary>
    private void OnStatisticsClick(object sender, RoutedEventArgs e)
    {
        ProfilingSidebarControl sidebar = GetCurrentPart<ProfilingSidebarControl>();
        List<string> columns = sidebar.ColumnNames();
        TableMetadataFilter filter;
        if (MetadataSelectionWindow.ShowSelectionDialog(GetCurrentProfile().LoadedDataset(), ref columns, out filter, AppStartup.GetConfiguration().TableMetadataDialogLocationAndSize, this))
        {
            sidebar.SetColumnNames(columns ?? new List<string>());
            if (filter != null)
            {
                sidebar.AddOrSelectColumnAndShowCounts(filter);
            }
        }
    }

    private void OnOpenFileClick(object sender, RoutedEventArgs e)
    {
        string path = FileDialogs.ShowOpenDialog("Delimited text (*.csv;*.tsv;*.txt)|*.csv;*.tsv;*.txt|All files (*.*)|*.*", "Open file", ".csv", string.Empty, true, this);
        if (string.IsNullOrEmpty(path))
        {
            return;
        }
        ImportProfile profile = new ImportProfile();
        profile.Settings().Source().FileName = path;
        if (FileDialog.ShowFileDialog(new FileItem(profile), this, true, Path.GetFileName(path)))
        {
            LoadPage(profile);
        }
    }

    private void OnOpenFolderClick(object sender, RoutedEventArgs e)
    {
        Microsoft.Win32.OpenFolderDialog dialog = new Microsoft.Win32.OpenFolderDialog() { Title = "Open folder" };
        if (dialog.ShowDialog(this) == true)
        {
            LoadCsPageIfNotDuplicated(dialog.FolderName, true);
        }
    }

    /// <summary>
    /// Writes the rows of the page to a delimited text file, with the settings of the page's last
    /// export (at first those it was read with); the dialog edits a copy, which the page keeps on OK.
    /// </summary>
    private void OnExportCsvClick(object sender, RoutedEventArgs e)
    {
        ImportProfile profile = GetCurrentProfile();
        ExportSettings settings = (profile.Export() ?? ExportSettings.FromSettingsSource(profile.Settings())).Clone();
        if (!TextFileDialog.ShowDialog(settings, this))
        {
            return;
        }
        profile.Export(settings);
        AppStartup.GetSessionStore().AddOrUpdate(profile);
        try
        {
            settings.WriteFile(profile.Dataset());
        }
        catch (Exception ex)
        {
            AppStartup.ReportError(ex, null);
        }
    }

    private void OnSaveSettingsClick(object sender, RoutedEventArgs e)
    {
        string path = FileDialogs.ShowSaveDialog(SettingsFilter, "Save settings", ".xml", string.Empty, true, this);
        if (!string.IsNullOrEmpty(path))
        {
            GetCurrentProfile().SaveFile(path);
        }
    }

    private void OnOpenSettingsClick(object sender, RoutedEventArgs e)
    {
        string path = FileDialogs.ShowOpenDialog(SettingsFilter, "Open settings", ".xml", string.Empty, true, this);
        if (!string.IsNullOrEmpty(path))
        {
            ImportProfile profile = new ImportProfile();
            try
            {
                profile.LoadFile(path);
            }
            catch (Exception ex)
            {
                AppStartup.ReportError(ex, null);
                return;
            }
            LoadPage(profile);
        }
    }

    private void OnExportProjectClick(object sender, RoutedEventArgs e)
    {
        ProjectExporter.ExportProject(GetCurrentProfile());
    }

    private void OnExitClick(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void OnHelpClick(object sender, RoutedEventArgs e)
    {
        AppStartup.OpenHelp();
    }

    private void OnReleaseNotesClick(object sender, RoutedEventArgs e)
    {
        AppStartup.OpenReleaseNotes();
    }

    private void OnWebsiteClick(object sender, RoutedEventArgs e)
    {
        AppStartup.OpenWebsite();
    }

    private void OnSupportClick(object sender, RoutedEventArgs e)
    {
        AppStartup.OpenSupportPage();
    }

    private void OnTutorialsClick(object sender, RoutedEventArgs e)
    {
        AppStartup.OpenTutorials();
    }

    private void OnCheckForUpdatesClick(object sender, RoutedEventArgs e)
    {
        updateChecker.ShowUpdates();
    }
}
