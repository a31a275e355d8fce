/// <summary>
/// Holds one choice for a list: a label, a tooltip, selected and default flags, and an optional tag
/// object, all set through the constructor or the setters. ToString returns the tooltip, or the
/// label when the tooltip is null or empty, so a control that displays items by ToString shows the
/// tooltip first.
/// </summary>
internal sealed class ListItem
{
    private object mTag;
    private bool mIsSelected;
    private bool mIsDefault;
    private string mLabel = string.Empty;
    private string mTooltip = string.Empty;

    public ListItem(string label, string tooltip, bool isSelected, bool isDefault, object tag = null)
    {
        SetLabel(label);
        SetTooltip(tooltip);
        SetIsSelected(isSelected);
        SetIsDefault(isDefault);
        SetTag(tag);
    }

    public string GetLabel()
    {
        return mLabel;
    }
    public void SetLabel(string value)
    {
        mLabel = value;
    }

    public string GetTooltip()
    {
        return mTooltip;
    }
    public void SetTooltip(string value)
    {
        mTooltip = value;
    }

    public object GetTag()
    {
        return mTag;
    }
    public void SetTag(object value)
    {
        mTag = value;
    }

    public bool GetIsSelected()
    {
        return mIsSelected;
    }
    public void SetIsSelected(bool value)
    {
        mIsSelected = value;
    }

    public bool GetIsDefault()
    {
        return mIsDefault;
    }
    public void SetIsDefault(bool value)
    {
        mIsDefault = value;
    }

    public override string ToString()
    {
        // With label "Red" and an empty tooltip the result is "Red"; with tooltip "Primary red" it
        // is "Primary red".
        if (string.IsNullOrEmpty(GetTooltip()))
        {
            return GetLabel();
        }
        return GetTooltip();
    }
}
