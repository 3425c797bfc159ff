/*
 * Immutable snapshot pairing query text, which may be null, with the rows it returned, each a
 * name-to-value dictionary, and a total row count.
 */
namespace TELTATRO.CRUD.UI.Components.Model
{
    using System.Collections.Generic;

    public class GridDataSourceCacheModel
    {
        public string? Query { get; }
        public IDictionary<string, object?>[] Rows { get; }
        public int TotalRowsCount { get; }

        public GridDataSourceCacheModel(string? query, IDictionary<string, object?>[] rows, int totalRowsCount)
        {
            Query = query;
            Rows = rows;
            TotalRowsCount = totalRowsCount;
        }
    }
}
