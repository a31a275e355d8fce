/// <summary>
/// Where the loading of one file stands.
/// </summary>
internal enum FileLoadStatus
{
    None,
    Loading,
    Loaded,
    Failed
}
