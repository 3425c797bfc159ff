// Stand-in for TELTATRO.Common.OtherExtensions.ListExtensions of the maker's TELTATRO.Common
// library, written from 006's caller: DataGrid.razor.cs imports this namespace and swaps two
// dragged-and-dropped rows with `currentRecords.Swap(fromIndex, dropIndex)`.
namespace TELTATRO.Common.OtherExtensions.ListExtensions
{
    public static class ListSwapExtensions
    {
        /// <summary>
        /// Exchanges, in place, the items at the two indexes ([A,B,C,D].Swap(0, 2) gives [C,B,A,D]).
        /// An index outside the list throws ArgumentOutOfRangeException.
        /// </summary>
        public static void Swap<T>(this IList<T> list, int firstIndex, int secondIndex)
        {
            ArgumentNullException.ThrowIfNull(list);
            (list[firstIndex], list[secondIndex]) = (list[secondIndex], list[firstIndex]);
        }
    }
}
