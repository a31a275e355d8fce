/*
 * Keeps the update-check settings (section name, last check date, update mode and skipped version)
 * and moves them to and from XML. LoadFrom looks for a child element named by the section name and
 * falls back to the root itself, using defaults for missing values. SaveTo appends a new section
 * element under the given root each time it is called, so it adds rather than replaces.
 */
using System;
using System.Xml.Linq;

using Morph.CSContracts.Util;

//++++
internal sealed class UpdateSettings
{
	#region Fields

	private string _sectionName = "ApplicationVersionDetails".Trim();

	private DateTime? _LastUpdateVersionCheckDateTime;

	private UpdateMode _AutoVersionCheckAction;

	private String _SkippedVersion = string.Empty;
	#endregion Fields

	/// <summary>
	/// A null or empty name keeps the default section name.
	/// </summary>
	public UpdateSettings(string sectionName = null)
	{
		// Use the given section name.
		//
		if (!string.IsNullOrEmpty(sectionName))
			this.SetElementName(sectionName);
	}

	#region Properties

	public string GetElementName()
	{
		return _sectionName;
	}

	public void SetElementName(string value)
	{
		_sectionName = value;
	}

	//.......

	public DateTime? GetLastCheckDate()
	{
		return _LastUpdateVersionCheckDateTime;
	}

	public void SetLastCheckDate(DateTime? value)
	{
		_LastUpdateVersionCheckDateTime = value;
	}

	//.......

	public UpdateMode GetMode()
	{
		return _AutoVersionCheckAction;
	}

	public void SetMode(UpdateMode value)
	{
		_AutoVersionCheckAction = value;
	}

	//.......

	public string GetSkippedVersion()
	{
		return _SkippedVersion;
	}

	public void SetSkippedVersion(string value)
	{
		_SkippedVersion = value;
	}
	#endregion Properties

	#region MyRegion
	public void LoadFrom(XElement xRoot)
	{
		// Set up passed in reference.
		//
		var thisSection = xRoot.Element(this.GetElementName());
		// With no child of the section name, values are read straight from the root element.
		if (thisSection == null)
			thisSection = xRoot;

		// Restore value from reference.
		//
		this.SetLastCheckDate(
			XmlUtil.GetXElementNullableDateTimeValue(thisSection,
			"LastUpdateVersionCheckDateTime", default(DateTime?)));
		// A missing AutoVersionCheckAction element yields AutoBugFixes.
		this.SetMode(XmlUtil.GetXElementEnumValue<UpdateMode>(thisSection, "AutoVersionCheckAction", UpdateMode.AutoBugFixes));
		// The current skipped version is the fallback, so a missing element keeps whatever value
		// was already set.
		this.SetSkippedVersion(XmlUtil.GetXElementValue(thisSection, "LatestApplicationVersion", this.GetSkippedVersion()));
	}//LoadFrom

	//.....................................

	/// <summary>
	/// Save our settings to a local structure that'll be saved by others serializing the settings.
	/// </summary>
	public void SaveTo(XElement xRoot)
	{
		// Save to XML structure.
		//
		var thisSection = new XElement(this.GetElementName());
		xRoot.Add(thisSection);

		thisSection.Add(new XElement("AutoVersionCheckAction", this.GetMode()));
		// The date element is written only when a date is set; LoadFrom then falls back to a null
		// date.
		if (this.GetLastCheckDate().HasValue)
			thisSection.Add(new XElement("LastUpdateVersionCheckDateTime", this.GetLastCheckDate().Value));

		// The skipped version is stored under LatestApplicationVersion, the same element name
		// LoadFrom reads it back from.
		XmlUtil.AddStringElementIfNotEmpty(thisSection, "LatestApplicationVersion", this.GetSkippedVersion());
	}//SaveTo
	#endregion MyRegion
}//class UpdateSettings
//++++
