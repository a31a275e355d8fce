using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using App.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;

/// <summary>
/// Represents the most recently used (MRU) files list.
/// </summary>
internal sealed class RecentFileList
{
    #region Private Declarations

    private string folderPath = string.Empty;
    private List<SavedProfile> entries = new List<SavedProfile>();
    private ItemCollection menuItems;
    private bool isHandlingClick;
    private ObjectEventHandler<Tuple<MenuItem, SavedProfile>> menuItemClicked;
    private EventHandler listChanged;
    #endregion

    #region Public Methods

    /// <summary>
    /// Gets the directory containing the MRU files.
    /// </summary>
    public string GetFolderPath() => folderPath;

    /// <summary>
    /// Sets the directory containing the MRU files.
    /// </summary>
    private void SetFolderPath(string path) => folderPath = path;

    /// <summary>
    /// Gets the most recently used (MRU) files list.
    /// </summary>
    public List<SavedProfile> GetEntries() => entries;

    /// <summary>
    /// Sets the most recently used (MRU) files list.
    /// </summary>
    private void SetEntries(List<SavedProfile> list) => entries = list;

    /// <summary>
    /// Initializes the most recently used (MRU) files.
    /// </summary>
    public void ChangeFolder(string path)
    {
        SetFolderPath(path);
        SetEntries(LoadEntries());
        TrimEntries();
    }

    /// <summary>
    /// Saves the MRU file to the list and to its directory containing the MRU files.
    /// </summary>
    public void AddOrUpdate(ImportProfile profile)
    {
        /* Don't throw any exceptions just because the MRU files couldn't be saved.
         * Skip saving the file settings instead. */
        try
        {
            // Entries are matched by their source, so reopening the same file updates its entry
            // instead of adding a duplicate.
            SavedProfile entry = FindEntry(profile);

            if (entry == null)
            {
                entry = new SavedProfile(profile);
                GetEntries().Add(entry);
            }
            else
            {
                entry.Profile(profile);
            }

            // Saving first updates the entry's last access time that the following sort relies on,
            // so the touched entry moves to the top before trimming.
            entry.SaveToDirectory(GetFolderPath());
            SetEntries(GetEntries().OrderByDescending(x => x.LastSaved()).ToList());
            // Trimming after sorting drops the oldest entries, never the one just saved.
            TrimEntries();
            RefreshMenu();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Saves the MRU file to the directory containing the MRU files.
    /// </summary>
    public void TouchEntry(SavedProfile entry)
    {
        entry.SaveToDirectory(GetFolderPath());
        RefreshMenu();
    }

    /// <summary>
    /// Gets the specified MRU file item.
    /// </summary>
    private SavedProfile FindEntry(ImportProfile profile) => GetEntries().FirstOrDefault(x => x.MatchesProfile(profile));

    /// <summary>
    /// Gets the most recently used (MRU) files from the directory containing the MRU files.
    /// </summary>
    private List<SavedProfile> LoadEntries()
    {
        List<SavedProfile> mruFiles = new List<SavedProfile>();

        // Any failure while listing or loading, including a missing folder, yields the entries
        // read so far instead of an exception.
        try
        {
            foreach (string filePath in Directory.GetFiles(GetFolderPath()))
            {
                string fileName = Path.GetFileName(filePath);

                /* Don't include any other file except for a GUID named file.
                 * Other files don't belong within the MRU directory. */
                if (Guid.TryParse(fileName, out _))
                {
                    SavedProfile mruFile = new SavedProfile(fileName);
                    mruFile.LoadFromDirectory(GetFolderPath());
                    mruFiles.Add(mruFile);
                }
            }
        }
        catch
        {
        }

        return mruFiles.OrderByDescending(x => x.LastSaved()).ToList();
    }

    /// <summary>
    /// Deletes items from the most recently used (MRU) files if necessary.
    /// </summary>
    private void TrimEntries()
    {
        // At most five entries are kept; with seven entries, excess is 2 and the last two (oldest)
        // are removed from both disk and list.
        int excess = GetEntries().Count - 5;

        if (excess > 0)
        {
            for (int j = 0; j <= excess - 1; j++)
            {
                // The list is sorted newest first, so the last element is always the oldest
                // remaining entry.
                var entry = GetEntries()[GetEntries().Count - 1];
                DeleteFile(entry.FileName());
                GetEntries().RemoveAt(GetEntries().Count - 1);
            }
        }
    }

    /// <summary>
    /// Deletes the file from its directory containing the MRU files.
    /// </summary>
    private void DeleteFile(string fileName)
    {
        /* Don't throw any exceptions just because the MRU file couldn't be deleted.
         * Skip deleting the file instead. */
        try
        {
            File.Delete(Path.Combine(GetFolderPath(), fileName));
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Refreshes the MRU files from the stored collection to the menu item.
    /// </summary>
    private void RefreshMenu()
    {
        if (menuItems == null)
        {
            return;
        }

        // Rebuilding is skipped while a click handler runs, since clearing the collection would
        // remove the menu item that raised the event; the click handler refreshes once it returns.
        if (isHandlingClick)
        {
            return;
        }

        menuItems.Clear();

        if (!CollectionUtil.IsListNullOrEmpty(GetEntries()))
        {
            foreach (SavedProfile mruFile in GetEntries())
            {
                ImageSource imageSource = mruFile.Profile().IsSingleFile() ? ImageLoader.Load(ResourceStrings.GetString(1641165435)) :
                    ImageLoader.Load(ResourceStrings.GetString(1641165355));
                var mruFileItem = ControlFactory.CreateMenuItem(mruFile.SourceFileName(), imageSource, null, mruFile, MenuItem_Click);

                TextBlock fileNameItem = ControlFactory.CreateTextBlock(mruFile.SourceFileName(), new Thickness(5), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, true, null);
                // The trimmed path is measured with the menu item's own font so the 350-unit width
                // fits what is actually drawn.
                mruFile.UpdateTrimmedPath(350, mruFileItem.FontFamily, mruFileItem.FontSize, mruFileItem.Foreground);

                TextBlock trimmedPathItem = ControlFactory.CreateTextBlock(mruFile.TrimmedPath(), new Thickness(5, 0, 5, 5), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null);
                trimmedPathItem.Foreground = (Brush)System.Windows.Application.Current.FindResource(ResourceStrings.GetString(1641165115));

                mruFileItem.Header = new StackPanel() { Orientation = Orientation.Vertical, Children = { fileNameItem, trimmedPathItem } };

                menuItems.Add(mruFileItem);
            }
        }
        else
        {
            // An empty list shows one disabled placeholder item instead of an empty menu.
            MenuItem placeholderItem = ControlFactory.CreateMenuItem(ResourceStrings.GetString(1641165081), null, null, null);
            placeholderItem.IsEnabled = false;
            menuItems.Add(placeholderItem);
        }
    }

    /// <summary>
    /// Handles the click of a recent file menu item.
    /// </summary>
    private void MenuItem_Click(object sender, RoutedEventArgs e)
    {
        MenuItem menuItem = (MenuItem)sender;
        SavedProfile mruFile = (SavedProfile)menuItem.Tag;
        // The flag must be set before raising the event and cleared after, so handlers that call
        // AddOrUpdate or TouchEntry do not rebuild the menu under this click.
        isHandlingClick = true;
        OnMenuItemClicked(new ObjectEventArgs<Tuple<MenuItem, SavedProfile>>(new Tuple<MenuItem, SavedProfile>(menuItem, mruFile)));
        isHandlingClick = false;
        // Saving after the handlers ran records the new access time of the chosen entry before the
        // menu is rebuilt.
        mruFile.SaveToDirectory(GetFolderPath());
        RefreshMenu();
    }

    /// <summary>
    /// Sets the parent list of MRU files.
    /// </summary>
    public void BindMenuItems(ItemCollection items)
    {
        // Binding triggers an immediate refresh so the menu reflects entries loaded before it
        // existed.
        menuItems = items;
        RefreshMenu();
    }

    #endregion

    #region Events

    /// <summary>
    /// Adds a handler that is called when a recent file item has been selected.
    /// </summary>
    public void AddMenuItemClickedHandler(ObjectEventHandler<Tuple<MenuItem, SavedProfile>> handler)
    {
        menuItemClicked += handler;
    }

    /// <summary>
    /// Removes a handler that is called when a recent file item has been selected.
    /// </summary>
    public void RemoveMenuItemClickedHandler(ObjectEventHandler<Tuple<MenuItem, SavedProfile>> handler)
    {
        menuItemClicked -= handler;
    }

    /// <summary>
    /// Adds a handler that is called when the recent files list has been changed.
    /// </summary>
    public void AddListChangedHandler(EventHandler handler)
    {
        listChanged += handler;
    }

    /// <summary>
    /// Removes a handler that is called when the recent files list has been changed.
    /// </summary>
    public void RemoveListChangedHandler(EventHandler handler)
    {
        listChanged -= handler;
    }

    /// <summary>
    /// Raises the notification that a recent file item has been selected.
    /// </summary>
    protected void OnMenuItemClicked(ObjectEventArgs<Tuple<MenuItem, SavedProfile>> e)
    {
        menuItemClicked?.Invoke(this, e);
    }

    /// <summary>
    /// Raises the notification that the recent files list has been changed.
    /// </summary>
    protected void OnListChanged(EventArgs e)
    {
        listChanged?.Invoke(this, e);
    }

    #endregion
}
