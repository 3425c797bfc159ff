/*
 * Compares grid rows held as string-keyed dictionaries by their SortedColumn value. Missing or
 * null values are ordered by a sign that flips with Direction. Strings compare case-insensitively
 * in the current culture. Other values use the default object comparer.
 */
using System.Collections.Generic;
using System;
using Syncfusion.Blazor.Grids;

namespace TELTATRO.CRUD.UI.Components.Helpers
{
  public class MissingValuesLastComparer : IComparer<object>
  {
    public string SortedColumn { get; set; }

    public SortDirection Direction { get; set; }

    public int Compare(object x, object y)
    {
      var vx = ValueOf(x);
      var vy = ValueOf(y);

      if (vx is null && vy is null)
      {
        return 0;
      }

      // In ascending order, a null x returns 1 and sorts after y. In descending order, the sign
      // flips to -1.
      var missingValueOrder = Direction == SortDirection.Descending ? -1 : 1;

      if (vx is null)
      {
        return missingValueOrder;
      }

      if (vy is null)
      {
        return -missingValueOrder;
      }

      if (vx is string x1 && vy is string y1)
      {
        return string.Compare(x1, y1, StringComparison.CurrentCultureIgnoreCase);
      }

      // Falls back to IComparable, which throws an ArgumentException for values that are not
      // comparable, including mixed types such as an int against a string.
      return Comparer<object>.Default.Compare(vx, vy);
    }

    object ValueOf(object row)
    {
      // A null SortedColumn, a row that is not a dictionary, or an absent key all count as a
      // missing value.
      if (SortedColumn != null &&
          row is IDictionary<string, object> dict)
      {
        if (dict.TryGetValue(SortedColumn, out var result))
        {
          return result;
        }
      }

      return null;
    }
  }
}
