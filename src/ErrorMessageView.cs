/// <summary>
/// A message that something went wrong: its text beside an icon.
/// </summary>
internal sealed class ErrorMessageView : App.Controls.LabeledImageControl
{
}
