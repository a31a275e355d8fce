/// <summary>
/// The button the program's own buttons derive from.
/// </summary>
internal class BaseButton : System.Windows.Controls.Button
{
}

/// <summary>
/// A button in a list's header row.
/// </summary>
internal sealed class SortHeaderButton : BaseButton
{
}
