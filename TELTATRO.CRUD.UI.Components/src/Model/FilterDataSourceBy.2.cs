/*
 * Holds one column/operator/value filter condition and renders it as SQL comparison text in
 * ToString. The column name passes through QueryBuilder.GetSafeSqlColumnName, and the value is
 * formatted according to its runtime type.
 */
using System.Globalization;
using TELTATRO.CRUD.UI.Components.Helpers;

namespace TELTATRO.CRUD.UI.Components.Model;

public class FilterDataSourceBy
{
    /// <summary>
    /// The name of the Column that the current Filter is configured to make
    /// </summary>
    public string ColumnName { get; set; }

    /// <summary>
    /// The Value that the Filter is configured to apply
    /// </summary>
    public object? Value { get; set; }

    /// <summary>
    /// The type of comparison Operator to use when applying this Filter
    /// </summary>
    public string? Operator
    {
        get => _operator;
        // Setting "!=" stores "<>". Every other text is kept as given, null included.
        set => _operator = value == "!=" ? "<>" : value;
    }
    /// <summary>
    /// Defaults to equality when no operator is ever assigned.
    /// </summary>
    private string? _operator = "=";

    public override bool Equals(object obj)
    {
        var objAsFilter = obj as FilterDataSourceBy;
        if (objAsFilter is null)
        {
            return false;
        }

        // Value is compared with object.Equals, so two boxed int 5 values are equal while an int 5
        // and a long 5 are not.
        return this.ColumnName == objAsFilter.ColumnName &
            Equals(this.Value, objAsFilter.Value) &
            objAsFilter.Operator == this.Operator;
    }

    /// <summary>
    /// The hash uses only Value, so equal filters always share a hash code. A null Value hashes to
    /// 0.
    /// </summary>
    public override int GetHashCode() => Value?.GetHashCode() ?? 0;

    public override string ToString()
    {
        if (Value is null)
        {
            return $"{QueryBuilder.GetSafeSqlColumnName(ColumnName)} {Operator} NULL";
        }

        if (Value is DateTime dtValue)
        {
            // The round-trip "O" format keeps the text independent of the current culture.
            return $"{QueryBuilder.GetSafeSqlColumnName(ColumnName)} {Operator} '{dtValue:O}'";
        }

        if (IsNumber(Value))
        {
            // A float or double that is NaN or outside decimal's range throws OverflowException
            // here. Int 42 with ">" gives "<column> > 42".
            var decValue = Convert.ToDecimal(Value, CultureInfo.InvariantCulture);
            return $"{QueryBuilder.GetSafeSqlColumnName(ColumnName)} {Operator} {decValue.ToString(CultureInfo.InvariantCulture)}";
        }

        var stringValue = Convert.ToString(Value);
        if (stringValue is not null)
        {
            // Single quotes are doubled, so it's becomes 'it''s'.
            return $"{QueryBuilder.GetSafeSqlColumnName(ColumnName)} {Operator} '{stringValue.Replace("'", "''")}'";
        }

        return $"{QueryBuilder.GetSafeSqlColumnName(ColumnName)} {Operator} NULL";
    }

    public static bool IsNumber(object value)
    {
        // Char, bool and enum values are not treated as numbers.
        return value is sbyte
            || value is byte
            || value is short
            || value is ushort
            || value is int
            || value is uint
            || value is long
            || value is ulong
            || value is float
            || value is double
            || value is decimal;
    }
}
