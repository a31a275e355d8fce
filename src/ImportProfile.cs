/*
 * Holds one import configuration: source and parsing settings, filters, per-column view settings
 * and optional export settings, plus the runtime state of the last load. Settings, Filters,
 * Columns and Export are saved as child elements of one XML element and copied by Clone. The
 * datasets, the profile view and the cancellation source are neither saved nor cloned. Setting
 * LoadedDataset rebuilds the profile view and reconciles Columns with the loaded fields by name,
 * so column settings carry over when a file's fields change. Two profiles count as the same when
 * their sources match, whatever their other settings.
 */
using Morph.CSContracts;
using System;
using System.Xml.Linq;

internal sealed class ImportProfile : IXmlPersistable
{
    /// <summary>
    /// The dataset from the last load; the LoadedDataset setter ties it to profileView and columns.
    /// </summary>
    private Morph.FSContracts.Dataset loadedDataset;

    /// <summary>
    /// Replaced by each CreateCancellation call, so CancelLoad acts only on the latest one.
    /// </summary>
    private System.Threading.CancellationTokenSource cancellation;

    private ImportSettings settings = new();

    private Morph.FSContracts.IDataset dataset;
    private Morph.FSContracts.Profiling.Views.ProfileDatasetView profileView;
    private Morph.CSContracts.FilterCollection filters = new();
    private ColumnSettings columns = new();

    /// <summary>
    /// Stays null until it is set or read from a DsProfile element; Save and Clone both handle the
    /// null case.
    /// </summary>
    private ExportSettings export;

    public ImportProfile()
    {

    }

    public ImportSettings Settings()
    {
        return this.settings;
    }
    public void Settings(ImportSettings value)
    {
        this.settings = value;
    }

    public Morph.CSContracts.FilterCollection Filters()
    {
        return this.filters;
    }
    public void Filters(Morph.CSContracts.FilterCollection value)
    {
        this.filters = value;
    }
    public ColumnSettings Columns()
    {
        return this.columns;
    }
    public void Columns(ColumnSettings value)
    {
        this.columns = value;
    }

    public ExportSettings Export()
    {
        return this.export;
    }
    public void Export(ExportSettings value)
    {
        this.export = value;
    }

    public Morph.FSContracts.IDataset Dataset()
    {
        return this.dataset;
    }
    public void Dataset(Morph.FSContracts.IDataset value)
    {
        this.dataset = value;
    }

    public Morph.FSContracts.Profiling.Views.ProfileDatasetView ProfileView()
    {
        return this.profileView;
    }
    /// <summary>
    /// Private, so the view can only change through LoadedDataset, which keeps it built from the
    /// current loaded dataset.
    /// </summary>
    private void ProfileView(Morph.FSContracts.Profiling.Views.ProfileDatasetView value)
    {
        this.profileView = value;
    }

    public Morph.FSContracts.Dataset LoadedDataset()
    {
        return this.loadedDataset;
    }
    public void LoadedDataset(Morph.FSContracts.Dataset value)
    {
        this.loadedDataset = value;
        // A null dataset clears the view, and SyncColumns then returns early, leaving the column
        // settings as they were.
        if (this.loadedDataset != null)
        {
            this.ProfileView(new Morph.FSContracts.Profiling.Views.ProfileDatasetView(this.loadedDataset));
        }
        else
        {
            this.ProfileView(null);
        }
        this.SyncColumns(this.loadedDataset);
    }

    public bool IsLoadedDatasetEmpty()
    {
        // Empty means null, zero rows or zero fields, so a dataset with fields but no rows counts
        // as empty.
        return this.LoadedDataset() == null || this.LoadedDataset().Length == 0 || this.LoadedDataset().Width == 0;
    }
    public bool IsDatasetEmpty()
    {
        return this.Dataset() == null || this.Dataset().Length == 0 || this.Dataset().Width == 0;
    }

    public string SourceFileName()
    {
        if (this.Settings().Source().IsEmpty())
        {
            return string.Empty;
        }

        // Only the last path segment of the source's display name is returned.
        return System.IO.Path.GetFileName(this.Settings().Source().GetDisplayName());
    }

    public string SourceDirectory()
    {
        // For one file, the directory is taken from its path; otherwise the source's folder path
        // is returned as it is.
        if (this.Settings().Source().GetMode() == SelectionMode2.Single)
        {
            return System.IO.Path.GetDirectoryName(this.Settings().Source().FileName);
        }
        else
        {
            return this.Settings().Source().GetFolderPath();
        }
    }


    public bool IsSingleFile()
    {
        return this.Settings().Source().GetMode() == SelectionMode2.Single;
    }

    public void Read(System.Xml.Linq.XElement element)
    {
        // Settings are always read. The filters, columns and export elements are optional, and
        // each one that is absent leaves the current value in place.
        this.Settings().Read(element.Element("DatasetViewSetup"));

        if (element.Element("DatasetFilterCollection") is not null)
        {
            this.Filters().Read(element.Element("DatasetFilterCollection"), true);
        }
        if (element.Element("Columns") is not null)
        {
            this.Columns().Read(element.Element("Columns"));
        }
        if (element.Element("DsProfile") is not null)
        {
            // A fresh ExportSettings is created before reading, so an earlier export object is not
            // reused.
            this.Export(new ExportSettings());
            this.Export().Read(element.Element("DsProfile"));
        }
    }

    public System.Xml.Linq.XElement Save(string name)
    {
        var element = new System.Xml.Linq.XElement(name, 
            this.Settings().Save("DatasetViewSetup"), 
            this.Filters().Save("DatasetFilterCollection", true),
            this.Columns().Save("Columns"));

        // Export is written only when it is non-null, because the type-pattern check fails for
        // null.
        if (this.Export() is ExportSettings)
        {
            element.Add(this.Export().Save("DsProfile"));
        }

        return element;
    }

    public void LoadFile(string path)
    {
        // A missing file is ignored and leaves the profile unchanged.
        if (!System.IO.File.Exists(path))
        {
            return;
        }

        var document = System.Xml.Linq.XDocument.Load(path);

        // The file's root must be named Document, matching what SaveFile writes.
        this.Read(document.Element("Document"));
    }

    public void SaveFile(string path)
    {
        new System.Xml.Linq.XDocument(this.Save("Document")).Save(path);
    }

    /// <summary>
    /// Only the saved parts are copied, so the copy starts with no datasets, no view and no
    /// cancellation source.
    /// </summary>
    public ImportProfile Clone()
    {
        var copy = new ImportProfile();
        copy.Settings(this.Settings().Clone());

        copy.Filters(this.Filters().Clone());
        copy.Columns(this.Columns().Clone());

        copy.Export(this.Export() != null ? this.Export().Clone() : null);

        return copy;
    }

    public bool IsSameProfile(ImportProfile other)
    {
        if (other == null)
        {
            return false;
        }

        return this.IsSameSource(other.Settings().Source());
    }
    public bool IsSameSource(InputFileSettings other)
    {
        if (other == null)
        {
            return false;
        }

        var source = this.Settings().Source();
        // The modes must match first. A single-file source then compares file names only, while a
        // folder source compares the folder, the file set, the search string, the extension and
        // the search mode.
        var same = source.GetMode() == other.GetMode();
        if (same)
        {
            if (source.GetMode() == SelectionMode2.Single)
            {
                same = source.FileName == other.FileName;
            }
            else
            {
                // File names are compared as sets, so the same files listed in another order still
                // match.
                same = source.GetFolderPath() == other.GetFolderPath() &&
                    Morph.CSContracts.Util.CollectionUtil.AreSetsEqual(source.GetFileNames(), other.GetFileNames()) &&
                    source.GetSearchString() == other.GetSearchString() &&
                    source.GetSearchExtension() == other.GetSearchExtension() &&
                    source.GetSearchMode() == other.GetSearchMode();
            }
        }
        return same;

    }

    /// <summary>
    /// Keeps Columns aligned with the loaded fields by name. Entries whose field is gone are
    /// dropped, and each new field gets a default ViewSettings added. For example, columns A, B, C
    /// with loaded fields B, C, D leave B and C and add D.
    /// </summary>
    private void SyncColumns(Morph.FSContracts.Dataset loaded)
    {
        if (loaded == null)
        {
            return;
        }

        if (loaded.Width > 0)
        {
            // Walks backwards so that removing an entry does not shift the indexes still to be
            // visited.
            for (var i = this.Columns().Count - 1; i >= 0; i--)
            {
                if (loaded.FindField(this.Columns()[i].GetName()) == null)
                {
                    this.Columns().Remove(this.Columns()[i]);
                }
            }

            for (var i = 0; i <= loaded.Fields.Length - 1; i++)
            {
                var name = loaded.Fields[i].Name;
                if (this.Columns().Find(name) == null)
                {
                    this.Columns().Add(new ViewSettings(name));
                }
            }
        }
        else
        {
            // A dataset with no fields clears all column settings.
            this.Columns().Clear();
        }
    }

    public System.Threading.CancellationTokenSource CreateCancellation()
    {
        // A new call replaces the previous source without cancelling it.
        this.cancellation = new System.Threading.CancellationTokenSource();
        return this.cancellation;
    }

    public void CancelLoad()
    {
        this.cancellation?.Cancel();
    }


}
