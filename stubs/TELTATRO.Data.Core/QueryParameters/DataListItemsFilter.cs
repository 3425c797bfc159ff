// Stand-in for the maker's TELTATRO.Data.Core (QueryParameters.DataListItemsFilter), which is not
// available. Written from how the callers in this repo use it; only the members they use.
namespace TELTATRO.Data.Core.QueryParameters
{
    /// <summary>
    /// Which rows of a data list to read. A new filter has an empty "AND" group, so it matches
    /// every row. With GetEveryNthRecord above 1 only every Nth matching row is kept, counted in
    /// the order of GetEveryNthRecordOrderingColumnName; 0 or 1 keeps every row.
    /// </summary>
    public class DataListItemsFilter
    {
        public ExpressionGroup ExpressionGroup { get; set; } = new ExpressionGroup();

        public int GetEveryNthRecord { get; set; }

        public string GetEveryNthRecordOrderingColumnName { get; set; } = "_id";
    }
}
