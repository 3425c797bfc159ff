// Stand-in for TELTATRO.Common.OtherExtensions.StringFunctions of the maker's TELTATRO.Common
// library, written from 006's callers: `text.IsNullOrEmpty()` / `text.IsNullOrWhiteSpace()` on
// strings (through `using TELTATRO.Common.OtherExtensions` or `using static ...StringFunctions`)
// and `StringFunctions.IsNullOrEmpty(text)` called directly (DataGrid.cs).
namespace TELTATRO.Common.OtherExtensions
{
    public static class StringFunctions
    {
        /// <summary>string.IsNullOrEmpty as an extension: true for null and "".</summary>
        public static bool IsNullOrEmpty(this string? value) => string.IsNullOrEmpty(value);

        /// <summary>string.IsNullOrWhiteSpace as an extension: true for null, "" and white space only.</summary>
        public static bool IsNullOrWhiteSpace(this string? value) => string.IsNullOrWhiteSpace(value);
    }
}
