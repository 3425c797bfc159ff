// Stand-in for the maker's TELTATRO.Data.Core (QueryParameters.AggregateOperation), which is not
// available. Written from the caller in this repo (007 DictionaryAggregateFunctions).
namespace TELTATRO.Data.Core.QueryParameters
{
    /// <summary>How numeric columns of grouped rows are combined: summed, or summed then averaged.</summary>
    public enum AggregateOperation
    {
        Sum,
        Average
    }
}
