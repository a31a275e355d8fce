/*
 * Pairs an import profile with the file name it is stored under in a directory, and tracks when it
 * was last saved and a shortened display form of its source directory. A profile built from an
 * ImportProfile gets a new GUID as its file name. One built from a file name is filled by
 * LoadFromDirectory, which reads the XML and takes the timestamp from the file. Source queries and
 * matching are delegated to the wrapped profile.
 */
using Morph.CSContracts.Util;
using System;
using System.IO;
using System.Windows.Media;
using System.Xml.Linq;

internal sealed class SavedProfile
{
    private string fileName = string.Empty;
    private ImportProfile profile;
    /// <summary>
    /// Set to now whenever Profile is assigned, then overwritten by the file's write time after
    /// loading or by now after saving.
    /// </summary>
    private System.DateTime lastSaved;
    private string trimmedPath;
    public SavedProfile(string fileName)
    {

        // The profile stays null until LoadFromDirectory or Profile is called, and the source
        // methods dereference it.
        this.FileName(fileName);
    }
    public SavedProfile(ImportProfile profile)
    {

        this.FileName(Guid.NewGuid().ToString());

        this.Profile(profile);
    }

    public string FileName()
    {
        return this.fileName;
    }
    public void FileName(string value)
    {
        this.fileName = value;
    }


    public ImportProfile Profile()
    {
        return this.profile;
    }
    public void Profile(ImportProfile value)
    {
        this.profile = value;
        this.LastSaved(System.DateTime.Now);
    }

    public DateTime LastSaved()
    {
        return this.lastSaved;
    }
    private void LastSaved(System.DateTime value)
    {
        this.lastSaved = value;
    }


    public string SourceFileName()
    {
        return this.Profile().SourceFileName();
    }

    public string SourceDirectory()
    {
        return this.Profile().SourceDirectory();
    }

    public bool IsSingleFile()
    {
        return this.Profile().IsSingleFile();
    }

    public void ReadProfile(System.Xml.Linq.XElement element)
    {
        this.Profile(new ImportProfile());
        // The stored layout nests the profile's Document element inside a FileInfo root, the same
        // shape ToXElement writes.
        this.Profile().Read(element.Element("Document"));
    }

    public System.Xml.Linq.XElement ToXElement()
    {
        return new System.Xml.Linq.XElement("FileInfo",
                this.Profile().Save("Document"));
    }

    public void LoadFromDirectory(string directory)
    {
        var path = Path.Combine(directory, this.FileName());

        // A missing file leaves the profile and the timestamp unchanged.
        if (!File.Exists(path))
        {
            return;
        }

        var document = System.Xml.Linq.XDocument.Load(path);

        this.ReadProfile(document.Root);

        // ReadProfile set the time to now; this replaces it with the file's write time.
        this.LastSaved(new FileInfo(path).LastWriteTime);
    }

    public void SaveToDirectory(string directory)
    {
        var path = Path.Combine(directory, this.FileName());

        new XDocument(this.ToXElement()).Save(path);

        this.LastSaved(DateTime.Now);
    }

    public bool MatchesProfile(ImportProfile other)
    {
        return this.Profile().IsSameProfile(other);
    }

    public string TrimmedPath()
    {
        return this.trimmedPath;
    }
    public void TrimmedPath(string value)
    {
        this.trimmedPath = value;
    }

    public void UpdateTrimmedPath(double maxWidth, FontFamily fontFamily, double fontSize, Brush foreground)
    {
        if (!string.IsNullOrEmpty(this.SourceDirectory()))
        {
            var directory = this.SourceDirectory();

            // A trailing backslash and then a trailing forward slash are removed before trimming,
            // so "C:\data\" becomes "C:\data".
            directory = StringUtil.RemoveIfEndsWith(directory, "\\");
            directory = StringUtil.RemoveIfEndsWith(directory, "/");

            this.TrimmedPath(WpfUtil.GetTrimmedPath(directory, maxWidth, fontFamily, fontSize, foreground));
        }
        else
        {
            this.TrimmedPath(string.Empty);
        }
    }

    public override string ToString()
    {
        return this.SourceFileName();
    }
}
