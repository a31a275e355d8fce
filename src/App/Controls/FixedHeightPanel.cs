namespace App.Controls
{
    /// <summary>
    /// A panel that sets two text keys when created and fixes its height at 300.
    /// </summary>
    internal sealed class FixedHeightPanel : PanelBase
    {
        public FixedHeightPanel()
        {
            this.SetRemoteText("EnumDataGridSelectYes");
            this.SetPlaceholderText("EnumDataGridContinue");
            this.Height = 300;
        }
    }
}
