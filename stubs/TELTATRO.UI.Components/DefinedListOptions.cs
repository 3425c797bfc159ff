// Stand-in for the maker's TELTATRO.UI.Components library, written from 006's callers (AddOne.razor,
// EditOne.razor.g.cs): what both defined-list drop-downs read from the "DefinedList" data list.
using TELTATRO.CRUD.DataAccess;
using TELTATRO.Data.Core.Dictionaries;

namespace TELTATRO.UI.Components
{
    /// <summary>One entry of a defined list as the drop-downs offer it.</summary>
    internal sealed record DefinedListOption(string Value, string Text, bool IsDefault);

    internal static class DefinedListOptions
    {
        internal const string DataListName = "DefinedList";

        /// <summary>
        /// The items of the "DefinedList" list whose DefinedListType is <paramref name="definedListType"/>,
        /// ordered by DefinedListSort and then by their text. An item's value is its
        /// DefinedListValue and its text its DefinedListDescription (its value when that is blank).
        /// Items without a value are left out. A blank type gives no items.
        /// </summary>
        internal static async Task<IReadOnlyList<DefinedListOption>> LoadAsync(IDataListQuery query, string dataStoreName, string definedListType)
        {
            if (string.IsNullOrWhiteSpace(definedListType))
                return Array.Empty<DefinedListOption>();

            var rows = await query.GetByFieldValue(dataStoreName, DataListName, "DefinedListType", definedListType)
                ?? Array.Empty<IDictionary<string, object>>();

            return rows
                .Select(row => new
                {
                    Value = row.GetSafeStringValue("DefinedListValue"),
                    Description = row.GetSafeStringValue("DefinedListDescription"),
                    Sort = row.GetSafeIntValue("DefinedListSort"),
                    IsDefault = row.GetSafeBooleanValue("DefinedListDefault") ?? false,
                })
                .Where(item => !string.IsNullOrEmpty(item.Value))
                .Select(item => new { item.Sort, Option = new DefinedListOption(item.Value, string.IsNullOrWhiteSpace(item.Description) ? item.Value : item.Description, item.IsDefault) })
                .OrderBy(item => item.Sort)
                .ThenBy(item => item.Option.Text, StringComparer.CurrentCultureIgnoreCase)
                .Select(item => item.Option)
                .ToList();
        }

        /// <summary>"form-select" plus the caller's validation classes.</summary>
        internal static string CssClass(string? validationCssClasses) =>
            string.IsNullOrWhiteSpace(validationCssClasses) ? "form-select" : $"form-select {validationCssClasses.Trim()}";
    }
}
