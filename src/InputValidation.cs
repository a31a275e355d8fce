/*
 * Static checks for dialog input. Each returns true when the input is acceptable; otherwise it
 * focuses the offending control, shows an error message and returns false, so callers can chain
 * the checks with && and stop at the first failure. Where an onFailed callback is given, it runs
 * before the focus and the message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;

#region Class

internal static class InputValidation
{
  #region Methods

  public static bool RequireText(TextBox textBox, string caption, bool keepWhitespace, Action onFailed)
  {
    // With keepWhitespace false the text is trimmed first, so three spaces fail. With true, only
    // an empty string fails.
    if (string.IsNullOrEmpty(keepWhitespace ? textBox.Text : textBox.Text.Trim()))
    {
      if (onFailed != null)
      {
        onFailed();
      }

      textBox.Focus();
      MessageDialogs.ShowError(caption + " darf nicht leer sein.", textBox);
      return false;
    }

    return true;
  }

  public static bool RequireSelection(ComboBox comboBox, string caption, Action onFailed)
  {
    // An editable combo box accepts typed text that matches no item, so any non-blank text passes
    // before the selection is examined.
    if (comboBox.IsEditable && !string.IsNullOrWhiteSpace(comboBox.Text))
    {
      return true;
    }

    // Fails when nothing is selected, when SelectedValue is null, or when the value's text is
    // empty.
    if (comboBox.SelectedIndex == -1 || comboBox.SelectedValue == null || comboBox.SelectedValue.ToString() == string.Empty)
    {
      if (onFailed != null)
      {
        onFailed();
      }

      comboBox.Focus();
      MessageDialogs.ShowError(caption + " darf nicht leer sein.", comboBox);
      return false;
    }

    return true;
  }

  public static bool RequirePassword(PasswordBox passwordBox, string caption, Action onFailed)
  {
    if (string.IsNullOrEmpty(passwordBox.Password))
    {
      if (onFailed != null)
      {
        onFailed();
      }

      passwordBox.Focus();
      MessageDialogs.ShowError(caption + " darf nicht leer sein.", passwordBox);
      return false;
    }

    return true;
  }

  public static bool RequireValidColumnName(TextBox textBox, string caption)
  {
    if (!ValidationUtil.IsValidColumnName(textBox.Text))
    {
      textBox.Focus();
      MessageDialogs.ShowError(caption + " ist kein gültiger Spaltenname.", textBox);
      return false;
    }

    return true;
  }

  public static bool RequireTableNotCyclicFromAction(ActionBase action, Table sourceTable, Control control, string tableName)
  {
    return RequireTableNotCyclic(action.Table, sourceTable, control, tableName);
  }

  public static bool RequireTableNotCyclic(Table table, Table sourceTable, Control control, string tableName)
  {
    // control may be null; the message is then shown without moving the focus.
    if (MorphUtil.IsTableCyclicallyDependent(table, sourceTable))
    {
      if (control != null)
      {
        control.Focus();
      }

      MessageDialogs.ShowError("Die Tabelle '" + tableName + "' würde eine zyklische Abhängigkeit erzeugen.");
      return false;
    }

    return true;
  }

  /// <summary>
  /// Fails only when the dataset is calculated and already contains the column.
  /// </summary>
  public static bool RequireNotCalculatedColumn(TextBox textBox, MetaDataset metaDataset, string columnName, string datasetName)
  {
    if (MetaDataset.IsCalculated(metaDataset) && ContractsUtil.ColumnExists(columnName, metaDataset.Dataset))
    {
      textBox.Focus();
      MessageDialogs.ShowError("Die Spalte '" + columnName + "' existiert bereits in '" + datasetName + "'.", textBox);
      return false;
    }

    return true;
  }

  /// <summary>
  /// Focus is invoked by reflection on the control that getControl returns for the first duplicate,
  /// and a null getControl or a null result skips focusing. The message uses the singular word for
  /// one duplicate and the plural for more.
  /// </summary>
  public static bool RequireNoDuplicates(IEnumerable<string> values, Func<string, Control> getControl, string caption, string context, Action onFailed)
  {
    List<string> duplicates = StringUtil.GetDuplicateStrings(values, false);

    if (CollectionHelper.HasItems<string>(duplicates))
    {
      if (onFailed != null)
      {
        onFailed();
      }

      Control control = null;

      if (getControl != null)
      {
        control = getControl(duplicates.First());

        if (control != null)
        {
          ReflectionUtil.InvokeInstanceMethod(control, "Focus", null);
        }
      }

      MessageDialogs.ShowError(string.Format("{0} '{1}' enthält doppelte {2}: {3}",
                                             caption,
                                             context,
                                             duplicates.Count == 1 ? "Wert" : "Werte",
                                             StringUtil.FormatStrings(duplicates, ", ")),
                               control);
      return false;
    }

    return true;
  }

  public static bool RequireProjectPath(Project project, string path, Control control)
  {
    // A rooted path always passes. A relative path passes only when project.FilePath is set.
    if (!Path.IsPathRooted(path) && string.IsNullOrEmpty(project.FilePath))
    {
      if (control != null)
      {
        control.Focus();
      }

      MessageDialogs.ShowError("Für relative Pfade muss das Projekt zuerst gespeichert werden.", control);
      return false;
    }

    return true;
  }

  #endregion
}

#endregion
