/*
 * Extracts the defined-list type name from a column name that follows a parenthesised naming
 * convention, and throws when the name is empty or has no parenthesised part.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace TELTATRO.CRUD.Core.Extensions;

public static class ColumnDefinitionExtensions
{
    public static string GetDefinedListTypeFromColumnName(this string columnName)
    {
        if (string.IsNullOrEmpty(columnName))
            throw new ArgumentException("GetDefinedListTypeFromColumnName: supplied columnName was empty or null.", nameof(columnName));
        
        // extract between "(" and ")", e.g. "AlertType[DL(Alert Type)]" returns "Alert Type"
        const string regex = "(?<=\\().+?(?=\\))";
        // The lookbehind and lookahead keep the parentheses out of the match, and lazy matching
        // stops at the first ")". Only the first match is used, so "A(B)(C)" gives "B".
        var firstMatch = Regex.Matches(columnName, regex, RegexOptions.Compiled).FirstOrDefault();

        if (firstMatch == null)
        {
            throw new Exception(
                $"Could not get defined list type from column name '{columnName}'. Make sure the column name has a defined list convention (e.g., 'AlertType[DL(Alert Type)]', 'AlertType[DL_CSV(Alert Type)]')");
        }

        return firstMatch.Value;
    }
}
