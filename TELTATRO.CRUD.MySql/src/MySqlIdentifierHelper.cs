/*
 * Wraps a column or table name in backticks after trimming spaces and existing backticks and
 * removing a surrounding pair of square brackets. It leaves "*", function-style expressions and
 * DISTINCT expressions unquoted, and returns blank input unchanged.
 */
using System;

namespace TELTATRO.CRUD.MySql
{
    public static class MySqlIdentifierHelper
    {
        public static string EscapeColumnOrTableName(string columnOrTableName)
        {
            if (string.IsNullOrWhiteSpace(columnOrTableName))
                return columnOrTableName;

            var name = columnOrTableName.Trim().Trim('`');
            if (name.StartsWith('[') && name.EndsWith(']'))
                name = name.Substring(1, name.Length - 2);

            // Examples: "[Name]" becomes "`Name`"; "COUNT(id)" contains both parentheses and no
            // bracket, so it is returned as is; "distinct Name" is also returned unquoted.
            if (name != "*" && !(name.Contains('(') && name.Contains(')') && !name.Contains('['))
                && !name.StartsWith("distinct", StringComparison.OrdinalIgnoreCase))
            {
                return $"`{name}`";
            }

            return name;
        }
    }
}
