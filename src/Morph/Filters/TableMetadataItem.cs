/*
 * Holds profiling statistics for one named column. Callers fill the raw counts and number or text
 * bounds through public setters. Calculate then turns each count into a fraction of Count, so it
 * must run after the counts are final. The derived values have private setters, so only Calculate
 * changes them, and they go stale if a count changes later.
 */
namespace Morph.Filters
{
  internal class TableMetadataItem
  {
    public string ColumnName { get; set; } = string.Empty;

    public TableMetadataItem(string columnName)
    {
      this.ColumnName = columnName;
    }
    
    public bool IsCalculated { get; set; }
    
    public int Count { get; set; }
    
    public int UniqueCount { get; set; }
    
    /// <summary>
    /// A marker string rather than a bool: set only when Count equals UniqueCount and Count is
    /// above zero, otherwise empty.
    /// </summary>
    public string AllUnique { get; private set; }
    
    public double? UniquesPercentage { get; private set; }
    
    public int NullCount { get; set; }
    
    public double? NullPercentage { get; private set; }
    
    public int ErrorCount { get; set; }
    
    public double? ErrorPercentage { get; private set; }
    
    public int MaxCount { get; set; }
    
    public int TextCount { get; set; }
    
    public double? TextPercentage { get; private set; }
    
    public int NumCount { get; set; }
    
    public double? NumPercentage { get; private set; }
    
    public int IntegerCount { get; set; }
    
    public double? IntegerPercentage { get; private set; }
    
    public int NonIntegerCount { get; set; }
    
    public double? NonIntegerPercentage { get; private set; }
    
    public int DateCount { get; set; }
    
    public int DateTimeCount { get; set; }
    
    public decimal? MinNumber { get; set; }
    
    public decimal? MaxNumber { get; set; }
    
    public int? MinTextLength { get; set; }
    
    public int? MaxTextLength { get; set; }
    
    public decimal? NumSum { get; set; }
    
    public decimal? NumAvg { get; set; }

    /// <summary>
    /// Results are fractions, not percents: 25 nulls out of 100 gives NullPercentage 0.25.
    /// </summary>
    public void Calculate()
    {
      // Dividing by a zero Count is avoided here; with no rows every ratio becomes null instead.
      if (Count > 0)
      {
        AllUnique = Count == UniqueCount ? "â" : string.Empty;
        // Casting both sides to double avoids integer division: 3 unique of 4 gives 0.75 rather
        // than 0.
        UniquesPercentage = (double)UniqueCount / (double)Count;
        NullPercentage = (double)NullCount / (double)Count;
        ErrorPercentage = (double)ErrorCount / (double)Count;
        TextPercentage = (double)TextCount / (double)Count;
        NumPercentage = (double)NumCount / (double)Count;
        IntegerPercentage = (double)IntegerCount / (double)Count;
        NonIntegerPercentage = (double)NonIntegerCount / (double)Count;
      }
      else
      {
        // The marker is cleared as well, so a reused item cannot keep a result from an earlier
        // nonzero Count.
        AllUnique = string.Empty;
        UniquesPercentage = null;
        NullPercentage = null;
        ErrorPercentage = null;
        TextPercentage = null;
        NumPercentage = null;
        IntegerPercentage = null;
        NonIntegerPercentage = null;
      }
    }
  }
}
