/*
 * Records one property change on an object: the target, the property name and the values before
 * and after. ApplyOriginalValue and ApplyModifiedValue write one of the two values back through
 * reflection by name, so the change can be reverted or reapplied. The text methods render both
 * values for display, as in Width: 80 -> 120.
 */
using Morph.CSContracts;
using Morph.CSContracts.Util;

#region Class

public sealed class PropertyChange
{
  #region Fields

  private object  target;
  private string  propertyName = string.Empty;
  private object  originalValue;
  private object  modifiedValue;

  #endregion

  #region Construction

  /// <summary>
  /// Values are stored as given and nothing is read from the target, so the caller must capture
  /// originalValue before changing the property.
  /// </summary>
  public PropertyChange(object target, string propertyName, object originalValue, object modifiedValue)
  {
    SetTarget(target);
    SetPropertyName(propertyName);
    SetOriginalValue(originalValue);
    SetModifiedValue(modifiedValue);
  }

  #endregion

  #region Methods

  public object GetTarget()
  {
    return target;
  }

  public void SetTarget(object value)
  {
    target = value;
  }

  public string GetPropertyName()
  {
    return propertyName;
  }

  public void SetPropertyName(string value)
  {
    propertyName = value;
  }

  public object GetOriginalValue()
  {
    return originalValue;
  }

  public void SetOriginalValue(object value)
  {
    originalValue = value;
  }

  public object GetModifiedValue()
  {
    return modifiedValue;
  }

  public void SetModifiedValue(object value)
  {
    modifiedValue = value;
  }

  public void ApplyOriginalValue()
  {
    ReflectionUtil.SetPropertyValue(GetTarget(), GetPropertyName(), GetOriginalValue());
  }

  public void ApplyModifiedValue()
  {
    ReflectionUtil.SetPropertyValue(GetTarget(), GetPropertyName(), GetModifiedValue());
  }

  public string GetOriginalText()
  {
    return FormatValue(GetOriginalValue());
  }

  public string GetModifiedText()
  {
    return FormatValue(GetModifiedValue());
  }

  /// <summary>
  /// Tables show their name instead of the type name. A null value shows as empty text.
  /// </summary>
  private string FormatValue(object value)
  {
    if (value is Table table)
    {
      return table.Name;
    }

    return value?.ToString() ?? string.Empty;
  }

  public override string ToString()
  {
    return GetPropertyName() + ": " + GetOriginalText() + " -> " + GetModifiedText();
  }

  #endregion
}

#endregion
