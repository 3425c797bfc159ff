// Stand-in for TELTATRO.Common.OtherExtensions of the maker's TELTATRO.Common library, written from
// its callers (004 SQLDataSource joins lists of column names, values and declarations with ToCsv;
// 006 tests records, field lists and toolbar items with IsNullOrEmpty).
namespace TELTATRO.Common.OtherExtensions
{
    public static class EnumerableExtensions
    {
        /// <summary>Joins the items with commas, with no quoting and no spaces: ["a", "b"] gives "a,b".</summary>
        public static string ToCsv(this IEnumerable<string> items) => string.Join(",", items);

        /// <summary>
        /// True when the sequence is null or has no items (a dictionary with no entries, an empty
        /// list or array). A string receiver binds to StringFunctions.IsNullOrEmpty instead.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T>? items) => items == null || !items.Any();
    }
}
