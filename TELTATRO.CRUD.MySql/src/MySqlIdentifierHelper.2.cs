/*
 * Wraps a MySQL table or column name in backticks, first removing any backticks or square brackets
 * already around it and leaving wildcards and expressions unquoted.
 */
namespace TELTATRO.CRUD.MySql;

public static class MySqlIdentifierHelper
{
    public static string EscapeColumnOrTableName(string columnOrTableName)
    {
        if (string.IsNullOrWhiteSpace(columnOrTableName))
        {
            return columnOrTableName;
        }

        // Removing outer backticks first keeps an already-quoted name such as "`id`" from ending
        // up as "``id``".
        var escapedValue = columnOrTableName.Trim().Trim('`');
        
        // COMPATIBILITY FIX: SQL Server style brackets -> MySQL backticks
        if (escapedValue.StartsWith('[') && escapedValue.EndsWith(']'))
        {
            escapedValue = escapedValue.Substring(1, escapedValue.Length - 2);
        }

        // "*", call-like text such as "COUNT(id)" and DISTINCT clauses are returned bare, because
        // backticks would turn them into a single identifier.
        if (escapedValue == "*" || (escapedValue.Contains('(') && escapedValue.Contains(')') && !escapedValue.Contains('[')) || escapedValue.StartsWith("distinct", System.StringComparison.OrdinalIgnoreCase))
        {
            return escapedValue;
        }

        return $"`{escapedValue}`";
    }
}
