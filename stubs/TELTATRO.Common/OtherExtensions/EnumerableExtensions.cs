// Stand-in for TELTATRO.Common.OtherExtensions of the maker's TELTATRO.Common library, written from
// its callers (004 SQLDataSource joins lists of column names, values and declarations with ToCsv).
namespace TELTATRO.Common.OtherExtensions
{
    public static class EnumerableExtensions
    {
        /// <summary>Joins the items with commas, with no quoting and no spaces: ["a", "b"] gives "a,b".</summary>
        public static string ToCsv(this IEnumerable<string> items) => string.Join(",", items);
    }
}
