/// <summary>
/// Contract with one parameterless Refresh method, for objects that can be refreshed on demand.
/// </summary>
internal interface IRefreshable
{
  void Refresh();
}
