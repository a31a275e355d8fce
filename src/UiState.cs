/// <summary>
/// What the program holds of its user interface between uses; nothing so far.
/// </summary>
internal sealed class UiState
{
}
