/// <summary>
/// Lists three update policies: automatic bug fixes, automatic new versions, or manual updating.
/// </summary>
internal enum UpdateMode
{
  AutoBugFixes,
  AutoNewVersions,
  Manual
};
