/*
 * Holds the release data read from one XML update description: version numbers, release date,
 * release notes link, version signature, the Is64Bit marker and note texts. Load fills every field
 * from child elements and falls back to defaults when they are missing. The comparison methods
 * check the stored major, minor and build numbers against the running application's version.
 */
using Morph.CSContracts.Util;
using System;
using System.Xml.Linq;

internal sealed class UpdateInfo
{
    private int major;
    private int minor;
    private int build;
    private System.DateTime releaseDate;

    private string releaseNotesUrl = string.Empty;

    private string versionSignature = string.Empty;

    /// <summary>
    /// Created empty in the constructor and then only cleared and refilled by Load, never replaced,
    /// so callers holding the list see each reload.
    /// </summary>
    private System.Collections.Generic.List<string> tags;

    public UpdateInfo()
    {

        this.Tags(new System.Collections.Generic.List<string>());
    }

    public int Major()
    {
        return this.major;
    }
    public void Major(int value)
    {
        this.major = value;
    }

    public int Minor()
    {
        return this.minor;
    }
    public void Minor(int value)
    {
        this.minor = value;
    }

    public int Build()
    {
        return this.build;
    }
    public void Build(int value)
    {
        this.build = value;
    }



    public string ReleaseNotesUrl()
    {
        return this.releaseNotesUrl;
    }
    public void ReleaseNotesUrl(string value)
    {
        this.releaseNotesUrl = value;
    }


    public System.DateTime ReleaseDate()
    {
        return this.releaseDate;
    }
    public void ReleaseDate(System.DateTime value)
    {
        this.releaseDate = value;
    }

    public string VersionSignature()
    {
        return this.versionSignature;
    }
    public void VersionSignature(string value)
    {
        this.versionSignature = value;
    }



    /// <summary>
    /// "1" for a 64-bit release, "0" for a 32-bit one.
    /// </summary>
    public string Is64Bit { get; private set; } = string.Empty;

    public System.Collections.Generic.List<string> Tags()
    {
        return this.tags;
    }
    private void Tags(System.Collections.Generic.List<string> value)
    {
        this.tags = value;
    }


    public void Load(System.Xml.Linq.XElement element)
    {
        this.Major(XmlUtil.GetXElementIntValue(element, "MajorVersion", 0));
        this.Minor(XmlUtil.GetXElementIntValue(element, "MinorVersion", 0));
        this.Build(XmlUtil.GetXElementIntValue(element, "Build", 0));

        this.ReleaseNotesUrl(XmlUtil.GetXElementValue(element, "ReleaseNotesLatestUrl", string.Empty));

        this.ReleaseDate(XmlUtil.GetXElementDateTimeValue(element, "ReleaseDate", default(System.DateTime)));

        this.VersionSignature(XmlUtil.GetXElementValue(element, "VersionSignature", string.Empty));

        this.Is64Bit = XmlUtil.GetXElementValue(element, "Is64Bit", string.Empty);

        // Earlier tags are cleared first so repeated loads do not pile up. Notes come from every
        // Note element at any depth below the element, in document order.
        this.Tags().Clear();
        foreach (var note in element.Descendants("Note"))
        {
            this.Tags().Add(note.Value);
        }
    }


    public bool MatchesAppVersion()
    {
        var v = WpfUtil.GetApplicationVersion();
        // The revision is not compared, so 2.3.4 matches an application at 2.3.4 whatever its
        // revision.
        return v.Major == this.Major() && v.Minor == this.Minor() && v.Build == this.Build();
    }

    public bool IsNewerMinor()
    {
        var v = WpfUtil.GetApplicationVersion();

        // Only major and minor count, and && binds tighter than ||. So 2.4.0 against an
        // application at 2.3.9 is true, while 2.3.9 against 2.3.1 is false.
        return this.Major() > v.Major || this.Major() == v.Major && this.Minor() > v.Minor;
    }

    public bool IsNewerThanApp()
    {
        var v = WpfUtil.GetApplicationVersion();

        // Compares from the most significant part down: 3.0.0 beats 2.9.9 and 2.3.5 beats 2.3.4,
        // while an equal version gives false.
        if (this.Major() > v.Major)
        {
            return true;
        }

        if (this.Major() == v.Major)
        {
            if (this.Minor() > v.Minor)
            {
                return true;
            }

            if (this.Minor() == v.Minor)
            {
                return this.Build() > v.Build;
            }
        }
        return false;
    }


    public string FormatVersion()
    {
        // No padding is added, so 2, 3 and 14 give "2.3.14".
        return this.Major().ToString() + "." + this.Minor().ToString() + "." + this.Build().ToString();
    }
}
