/*
 * Lists three ways to match text: plain text, wildcard patterns, or regular expressions.
 */
#region utility types

internal enum TextMatchMode
{
  PlainText,
  WildCard,
  RegExp
}

#endregion
