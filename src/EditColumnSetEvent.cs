/// <summary>
/// Declares two contracts: one reads values in sequence and can restart, one checks for and applies
/// updates.
/// </summary>
internal interface IColumnScanner
{
  bool HasMoreValues();

  object ReadValue();

  void Reset();
}

internal interface IUpdateChecker
{
  void CheckForUpdates();

  void ApplyUpdate();
}
