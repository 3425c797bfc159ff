/*
 * Pairs a query string with its rows, each a column-to-value dictionary, and a separate total row
 * count, all set in the constructor.
 */
namespace TELTATRO.CRUD.UI.Components.Model;

public class GridDataSourceCacheModel
{
    public GridDataSourceCacheModel(string query, IDictionary<string, object>[] rows, int totalRowsCount)
    {
        Query = query;
        Rows = rows;
        TotalRowsCount = totalRowsCount;
    }

    public string Query { get; }

    public IDictionary<string, object>[] Rows { get; }

    public int TotalRowsCount { get; }
}
