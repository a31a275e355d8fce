/*
 * Holds the input-file selection of a profile in one of three modes: a single file, a hand-picked
 * list of names in one folder, or a folder search by plain text, wildcard or regular expression.
 * Read and Save persist only the fields that belong to the current mode, so values of other modes
 * stay in memory but are not written to XML. GetFilePaths and GetFirstFullPath turn the settings
 * into full paths, and for searches they call ListMatchingFiles and FindFirstMatch, which list the
 * folder on disk at call time. ToInputFileDefinition passes the same values on to an import
 * action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using System.IO;
using System.Xml.Linq;

#region Class

internal sealed class InputFileSettings : IXmlPersistable
{
  #region Fields

  private string               fileName         = String.Empty;
  private string               folderPath       = String.Empty;
  private StringCollection     fileNames        = new StringCollection();
  private string               searchString     = String.Empty;
  private string               searchExtension  = String.Empty;
  /// <summary>
  /// Left at the enum's default value until SetMode or Read runs.
  /// </summary>
  private SelectionMode2       mode;
  private TextMatchMode        searchMode;
  private bool                 includeFilePaths;

  #endregion

  #region Construction

  public InputFileSettings()
  {
  }

  #endregion

  #region Methods

  public SelectionMode2 GetMode()
  {
    return mode;
  }

  public void SetMode(SelectionMode2 value)
  {
    mode = value;
  }

  public string FileName
  {
    get
    {
      return fileName;
    }
    set
    {
      fileName = value;
    }
  }

  public string GetFolderPath()
  {
    return folderPath;
  }
  public void SetFolderPath(string value)
  {
    folderPath = value;
  }

  public StringCollection GetFileNames()
  {
    return fileNames;
  }
  public void SetFileNames(StringCollection value)
  {
    fileNames = value;
  }

  public string GetSearchString()
  {
    return searchString;
  }
  public void SetSearchString(string value)
  {
    searchString = value;
  }

  public string GetSearchExtension()
  {
    return searchExtension;
  }
  public void SetSearchExtension(string value)
  {
    searchExtension = value;
  }

  public TextMatchMode GetSearchMode()
  {
    return searchMode;
  }
  public void SetSearchMode(TextMatchMode value)
  {
    searchMode = value;
  }

  public bool GetIncludeFilePaths()
  {
    return includeFilePaths;
  }
  public void SetIncludeFilePaths(bool value)
  {
    includeFilePaths = value;
  }

  public void Read(XElement xml)
  {
    // A missing Mode attribute yields Single. Fields that do not belong to the mode being read are
    // not reset, so they keep whatever this instance held before.
    mode = XmlUtil.GetXAttributeEnumValue<SelectionMode2>(xml, "Mode", SelectionMode2.Single);

    if (mode == SelectionMode2.Single)
    {
      FileName = XmlUtil.GetXAttributeValue(xml, "CSFilePath", true, false);
    }
    else if (HelperUtil.IsOneOf(mode, new object[2]
                                      {
                                        SelectionMode2.MultipleSelect,
                                        SelectionMode2.MultipleSearch
                                      }))
    {
      SetFolderPath(XmlUtil.GetXAttributeValue(xml, "FolderPath", true, false));
      SetIncludeFilePaths(XmlUtil.GetXAttributeBoolValue(xml, "IncludeFilePaths", false));

      if (mode == SelectionMode2.MultipleSelect)
      {
        // Reads into the collection this instance already holds instead of assigning a new one.
        GetFileNames().Read(xml.Element("FileNames"));
      }
      else
      {
        SetSearchString(XmlUtil.GetXAttributeValue(xml, "SearchString", true, false));
        SetSearchExtension(XmlUtil.GetXAttributeValue(xml, "SearchExtension", true, false));
        // A missing SearchMode attribute falls back to PlainText.
        SetSearchMode(XmlUtil.GetXAttributeEnumValue<TextMatchMode>(xml, "SearchMode", TextMatchMode.PlainText));
      }
    }
  }

  public XElement Save(string name)
  {
    // The mode is stored as the enum member's name.
    XElement xml = new XElement(name,
                                new XAttribute("Mode", mode));

    // Mirrors Read: only the attributes of the current mode are written, so a saved Single setting
    // carries no folder or search data. A mode outside these three writes only the Mode attribute.
    if (mode == SelectionMode2.Single)
    {
      xml.Add(new XAttribute("CSFilePath", FileName));
    }
    else if (HelperUtil.IsOneOf(mode, new object[2]
                                      {
                                        SelectionMode2.MultipleSelect,
                                        SelectionMode2.MultipleSearch
                                      }))
    {
      xml.Add(new XAttribute("FolderPath", GetFolderPath()),
              new XAttribute("IncludeFilePaths", GetIncludeFilePaths()));

      if (mode == SelectionMode2.MultipleSelect)
      {
        xml.Add(GetFileNames().Save("FileNames"));
      }
      else
      {
        xml.Add(new XAttribute("SearchString", GetSearchString()),
                new XAttribute("SearchExtension", GetSearchExtension()),
                new XAttribute("SearchMode", GetSearchMode()));
      }
    }

    return xml;
  }

  /// <summary>
  /// The file-name collection is passed through its own Clone method. The other fields are strings,
  /// enums and a bool, so they are copied directly.
  /// </summary>
  public InputFileSettings Clone()
  {
    InputFileSettings result = new InputFileSettings();

    result.SetMode(GetMode());
    result.FileName = FileName;
    result.SetFolderPath(GetFolderPath());
    result.SetFileNames(GetFileNames().Clone());
    result.SetSearchString(GetSearchString());
    result.SetSearchExtension(GetSearchExtension());
    result.SetSearchMode(GetSearchMode());
    result.SetIncludeFilePaths(GetIncludeFilePaths());
    return result;
  }

  /// <summary>
  /// Single returns FileName even when it is empty, which gives a one-item list. MultipleSelect
  /// joins each name with the folder, so folder C:\in and name a.csv give C:\in\a.csv.
  /// MultipleSearch lists the folder on disk and can throw if the folder is missing. Any other mode
  /// returns an empty list.
  /// </summary>
  public List<string> GetFilePaths()
  {
    List<string> result = new List<string>();
    if (mode == SelectionMode2.Single)
    {
      result.Add(FileName);
    }
    else if (GetMode() == SelectionMode2.MultipleSelect)
    {
      foreach (string compFileName in GetFileNames())
      {
        result.Add(Path.Combine(GetFolderPath(), compFileName));
      }
    }
    else if (GetMode() == SelectionMode2.MultipleSearch)
    {
      return ListMatchingFiles(GetFolderPath(), GetSearchString(), GetSearchExtension(), GetSearchMode());
    }

    return result;
  }

  /// <summary>
  /// For a search this stops at the first hit instead of listing every match. It returns empty for
  /// an empty MultipleSelect list, for a search without matches and for an unknown mode. Exceptions
  /// from the folder listing propagate to the caller.
  /// </summary>
  public string GetFirstFullPath()
  {
    if (mode == SelectionMode2.Single)
    {
      return FileName;
    }
    if (GetMode() == SelectionMode2.MultipleSelect)
    {
      if (CollectionUtil.IsListNullOrEmpty(GetFileNames()))
      {
        return string.Empty;
      }

      return Path.Combine(GetFolderPath(), GetFileNames()[0]);
    }
    if (GetMode() == SelectionMode2.MultipleSearch)
    {
      return FindFirstMatch(GetFolderPath(), GetSearchString(), GetSearchExtension(), GetSearchMode());
    }

    return string.Empty;
  }

  /// <summary>
  /// Any exception from resolving the path, such as a missing or inaccessible search folder,
  /// becomes an empty string.
  /// </summary>
  public string GetFirstFullPathOrEmpty()
  {
    try
    {
      return GetFirstFullPath();
    }
    catch
    {
      return string.Empty;
    }
  }

  /// <summary>
  /// Unlike GetFirstFullPathOrEmpty, this can throw, because it calls GetFirstFullPath directly.
  /// </summary>
  public bool HasPath()
  {
    return !string.IsNullOrEmpty(GetFirstFullPath());
  }

  /// <summary>
  /// In MultipleSearch mode this returns false, because IsMultiSelectEmpty also requires
  /// MultipleSelect, so a search setting is never reported as empty.
  /// </summary>
  public bool IsEmpty()
  {
    if (mode == SelectionMode2.Single)
    {
      return IsSingleFileEmpty();
    }
    else
    {
      return IsMultiSelectEmpty();
    }
  }

  public bool IsSingleFileEmpty()
  {
    return mode == SelectionMode2.Single && String.IsNullOrEmpty(FileName);
  }

  public bool IsMultiSelectEmpty()
  {
    return mode == SelectionMode2.MultipleSelect && CollectionUtil.IsListNullOrEmpty(GetFileNames());
  }

  /// <summary>
  /// Multi-file settings show the first resolved path followed by a marker. A search without any
  /// match shows only the marker.
  /// </summary>
  public string GetDisplayName()
  {
    if (IsEmpty())
    {
      return "(Leerer Datensatz)";
    }
    else if (mode == SelectionMode2.Single)
    {
      return FileName;
    }
    else
    {
      return GetFirstFullPathOrEmpty() + " (...)";
    }
  }

  /// <summary>
  /// Single mode sets only FileName on the definition. Every other mode copies all folder and
  /// search fields, whichever of them that mode uses.
  /// </summary>
  public InputFileDefinition ToInputFileDefinition(ImportDelimitedTextAction action)
  {
    var definition = new InputFileDefinition(
      action)
      {
        Mode = mode
      };

    if (mode == SelectionMode2.Single)
    {
      definition.FileName = new TypifiedPath(FileName, false);
    }
    else
    {
      definition.FolderPath = new TypifiedPath(GetFolderPath(), true);
      definition.FileNames = GetFileNames();
      definition.SearchString = GetSearchString();
      definition.SearchExtension = GetSearchExtension();
      definition.SearchMode = GetSearchMode();
      definition.IncludeFilePaths = GetIncludeFilePaths();
    }

    return definition;
  }

  /// <summary>
  /// Lists only the top level of the folder. Plain text filters by extension and by file name.
  /// Wildcard hands searchText to Directory.GetFiles as its search pattern and ignores extension.
  /// Every other mode applies searchText as a regular expression to the full path and also ignores
  /// extension. Directory.GetFiles throws for a missing folder, and the exception reaches the
  /// caller.
  /// </summary>
  public static List<string> ListMatchingFiles(string folderPath
    , string searchText, string extension, TextMatchMode matchMode)
  {
    var filePaths = new List<string>();

    switch (matchMode)
    {
      case TextMatchMode.PlainText:
      {
        string[] compFilePaths = Directory.GetFiles(folderPath);

        // An empty search text together with extension * returns the whole listing without testing
        // each file.
        if (string.IsNullOrEmpty(searchText) && extension == "*")
        {
          return compFilePaths.ToList();
        }

        for (int i = 0; i <= compFilePaths.Length - 1; i++)
        {
          if (MatchesPlainText(compFilePaths[i], searchText, extension))
          {
            filePaths.Add(compFilePaths[i]);
          }
        }

        break;
      }
      // A blank or whitespace-only search text lists all files instead of being used as a pattern.
      case TextMatchMode.WildCard:
        {
          // http://de.wikipedia.org/wiki/Wildcard_%28Informatik%29
          string[] compFilePaths = string.IsNullOrWhiteSpace(searchText)
                                     ? Directory.GetFiles(folderPath)
                                     : Directory.GetFiles(
                                         folderPath, searchText,
                                         SearchOption
                                           .TopDirectoryOnly);

          for (int i = 0; i <= compFilePaths.Length - 1; i++)
          {
            filePaths.Add(compFilePaths[i]);
          }
          break;
        }
      default:
        {
          string[] compFilePaths = Directory.GetFiles(folderPath);
          // An empty pattern returns everything. A whitespace-only pattern still reaches
          // MatchesRegex, which also accepts every file.
          if (string.IsNullOrEmpty(searchText))
          {
            return compFilePaths.ToList();
          }

          for (int i = 0; i <= compFilePaths.Length - 1; i++)
          {
            if (MatchesRegex(compFilePaths[i], searchText))
            {
              filePaths.Add(compFilePaths[i]);
            }
          }

          break;
        }
    }

    return filePaths;
  }

  /// <summary>
  /// Uses the same matching rules as ListMatchingFiles but returns the first hit in the order
  /// GetFiles gives. It returns an empty string when nothing matches or the folder holds no files.
  /// </summary>
  public static string FindFirstMatch(
    string folderPath, string searchText, string extension, TextMatchMode matchMode)
  {
    switch (matchMode)
    {
      case TextMatchMode.PlainText:
        {
          string[] compFilePaths = Directory.GetFiles(folderPath);

          if (string.IsNullOrEmpty(searchText) && extension == "*")
          {
            if (!CollectionUtil.IsListNullOrEmpty(compFilePaths))
            {
              return compFilePaths[0];
            }

            return string.Empty;
          }

          for (int i = 0; i <= compFilePaths.Length - 1; i++)
          {
            if (MatchesPlainText(compFilePaths[i], searchText, extension))
            {
              return compFilePaths[i];
            }
          }
          break;
        }
      case TextMatchMode.WildCard:
        {
          string[] compFilePaths = string.IsNullOrWhiteSpace(searchText)
                                     ? Directory.GetFiles(folderPath)
                                     : Directory.GetFiles(
                                         folderPath, searchText,
                                         SearchOption
                                           .TopDirectoryOnly);

          if (!CollectionUtil.IsListNullOrEmpty(compFilePaths))
          {
            return compFilePaths[0];
          }
          break;
        }
      default:
        {
          string[] compFilePaths = Directory.GetFiles(folderPath);

          if (string.IsNullOrEmpty(searchText))
          {
            if (!CollectionUtil.IsListNullOrEmpty(compFilePaths))
            {
              return compFilePaths[0];
            }

            return string.Empty;
          }

          for (int i = 0; i <= compFilePaths.Length - 1; i++)
          {
            if (MatchesRegex(compFilePaths[i], searchText))
            {
              return compFilePaths[i];
            }
          }
          break;
        }
    }

    return string.Empty;
  }

  /// <summary>
  /// Example: extension .csv becomes csv, and the file C:\in\Sales_North.CSV has extension CSV,
  /// which matches case-insensitively. The search text north is found in Sales_North, so the result
  /// is true. The search text is compared with the file name only, never with the folder or the
  /// extension.
  /// </summary>
  private static bool MatchesPlainText(
    string filePath, string searchText, string extension)
  {
    // Textsuche
    if (String.IsNullOrWhiteSpace(searchText) && extension == "*")
    {
      return true;
    }

    // FilePath-Ext Abgleich
    if (extension != "*")
    {
      if (extension.StartsWith("."))
      {
        extension = StringUtil.RemoveLeft(extension, 1);
      }

      // Path.GetExtension keeps the leading dot, which is trimmed here so both sides compare
      // without it. A file without an extension yields an empty string and fails any named
      // extension.
      string fileExt = Path.GetExtension(filePath).TrimStart('.');

      if (!StringUtil.AreStringsEqualCaseInsensitive(extension, fileExt))
      {
        return false;
      }
    }

    // Suchbegriff-Abgleich
    return String.IsNullOrEmpty(searchText) || StringUtil.StringContainsCaseInsensitive(Path.GetFileNameWithoutExtension(filePath), searchText);
  }

  /// <summary>
  /// Runs on the whole path, not just the file name, so a pattern such as ^report does not match
  /// C:\in\report.csv. An invalid pattern makes Regex.IsMatch throw ArgumentException.
  /// </summary>
  private static bool MatchesRegex(string filePath, string pattern)
  {
    // Textsuche
    if (String.IsNullOrWhiteSpace(pattern))
    {
      return true;
    }

    return System.Text.RegularExpressions.Regex.IsMatch(
      filePath, pattern);
  }

  #endregion
}

#endregion
