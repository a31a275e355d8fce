/*
 * Lists three selection modes: a single item, multiple selection, or multiple search.
 */
#region utility types

internal enum SelectionMode2
{
  Single,
  MultipleSelect,
  MultipleSearch
}

#endregion
