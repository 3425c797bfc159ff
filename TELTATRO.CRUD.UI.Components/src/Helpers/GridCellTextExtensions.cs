/*
 * The text of a date or yes/no cell of DataGrid: read from the row (an ExpandoObject) by column
 * name. A date is shown in its column's IANA time zone when the grid's column has one (the stored
 * value is UTC), else as stored; yes/no values read "Yes" or "No". A missing value gives "".
 */
using TELTATRO.Data.Core.Dictionaries;

namespace TELTATRO.CRUD.UI.Components.Helpers;

public static class GridCellTextExtensions
{
    public static string GetDateTimeStringInLocalZone<T>(this object row, string columnName, string format,
        bool replaceNewlines = false, string? replaceNewlinesWith = null, DataGrid<T>? owner = null)
    {
        var value = (row as IDictionary<string, object>)?.GetSafeDateTimeValue(columnName);
        if (value is null || value == DateTime.MinValue)
        {
            return "";
        }
        var zoneID = owner?.DataColumns?.FirstOrDefault(c => c.Name == columnName)?.IANATimeZoneID;
        return ReplaceNewlines(GridDateTimeZone.Format(value.Value, zoneID, format), replaceNewlines, replaceNewlinesWith);
    }

    /// <summary>format is not used: a yes/no value has one text each way.</summary>
    public static string GetBoolStringInLocalZone(this object row, string columnName, string? format,
        bool replaceNewlines = false, string? replaceNewlinesWith = null)
    {
        var value = (row as IDictionary<string, object>)?.GetSafeBooleanValue(columnName);
        return ReplaceNewlines(value is null ? "" : value.Value ? "Yes" : "No", replaceNewlines, replaceNewlinesWith);
    }

    private static string ReplaceNewlines(string text, bool replaceNewlines, string? replaceNewlinesWith) =>
        replaceNewlines ? text.ReplaceLineEndings(replaceNewlinesWith ?? "") : text;
}
