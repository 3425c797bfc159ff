/*
 * Formats one cell value for use in a friendly ID. A null value stays null. When a date format is
 * given, a DateTime, or a string that parses as one, is formatted with it in the invariant
 * culture. Every other value uses ToString.
 */
using System.Globalization;

namespace TELTATRO.CRUD.Core.Compliance
{
    public static class FriendlyIDFormatter
    {
        public static string? GetSafeFormattedValue(object? value, string? dateFormat)
        {
            if (value is null) return null;
            
            if (!string.IsNullOrWhiteSpace(dateFormat) && TryGetDateTime(value, out var dateTime))
            {
                return dateTime.ToString(dateFormat, CultureInfo.InvariantCulture);
            }
            
            return value.ToString();
        }
        
        private static bool TryGetDateTime(object value, out DateTime result)
        {
            if (value is DateTime dateTime)
            {
                result = dateTime;
                return true;
            }
            
            // The parse uses the current culture. Strings that do not parse fall through to
            // ToString unchanged.
            if (value is string stringValue && DateTime.TryParse(stringValue, out result))
            {
                return true;
            }
            
            result = default;
            return false;
        }
    }
}
