/*
 * Holds one column/operator/value condition and renders it as SQL comparison text through
 * ToString. The column name passes through QueryBuilder.GetSafeSqlColumnName, the value is
 * formatted according to its runtime type, and the operator is inserted verbatim after "!=" has
 * been rewritten. Equality covers all three parts, so conditions can be compared with each other.
 */
namespace TELTATRO.CRUD.UI.Components.Model;

using System.Globalization;
using TELTATRO.CRUD.UI.Components.Helpers;

public class FilterDataSourceBy
{
    public string ColumnName { get; set; }
    public object Value { get; set; }

    /// <summary>
    /// Defaults to equality when no operator is ever assigned.
    /// </summary>
    private string _operator = "=";

    /// <summary>
    /// Comparison operator to reference between <see cref="ColumnName"/> and <see cref="Value"/>.
    /// This MUST be a safe operator because this value is inserted into a SQL statement
    /// as is
    /// </summary>
    /// <remarks>
    /// Supports the following operators:
    ///  <list type="table">
    ///  <item>
    ///  <term>=</term>
    ///  <description>Equal</description>
    ///  </item>
    ///  <item>
    ///  <term> !=</term>
    ///  <description>Not equal</description>
    ///  </item>
    ///  <item>
    ///  <term> &lt; </term>
    ///  <description>Less than</description>
    ///  </item>
    ///  <item>
    ///  <term> &gt; </term>
    ///  <description>Greater than</description>
    ///  </item>
    ///  <item>
    ///  <term> &lt;= </term>
    ///  <description>Less than or equal</description>
    ///  </item>
    ///  <item>
    ///  <term> &gt;= </term>
    ///  <description>Greater than or equal</description>
    ///  </item>
    ///  </list>
    /// </remarks>
    public string Operator { 
        get
        {
            return _operator;
        }
        set
        {
            // Setting "!=" stores "<>", so reading Operator back returns "<>"; every other text is
            // kept unchanged, null included.
            _operator = value == "!=" ? "<>" : value;
        } 
    }

    public override bool Equals(object? obj)
    {
        FilterDataSourceBy? o = obj as FilterDataSourceBy;
        if (o is null)
        {
            return false;
        }
        // Value is compared with object.Equals, so two boxed ints of 5 are equal while an int 5
        // and a long 5 are not.
        return this.ColumnName == o.ColumnName && Equals(this.Value, o.Value) && o.Operator == this.Operator;
    }

    public override int GetHashCode()
    {
        return this.Value?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// Returns a syntactically valid representation of this filter expression.
    /// NOTE: You MUST validate all user input data prior to using this function
    /// as data is inserted directly into the returned sting
    /// </summary>
    /// <returns></returns>
    public override string ToString() {
        /* 
            Need to ensure data is safe. This object should not be accessible to the
            UI directly, but rather only by code
        */

        if (Value == null)
        {
               // A null Value produces the literal NULL after the operator instead of a quoted
               // value.
               return QueryBuilder.GetSafeSqlColumnName(ColumnName) + " " + Operator + " NULL";
        }

        switch(Value) {
            // DateTime values are quoted in ISO 8601 round-trip form with seven fractional digits,
            // so the text does not depend on the current culture.
            case DateTime dt:
                // Specifically requesting the round-trip format to avoid culture or locale specific formatting.
                return $"{QueryBuilder.GetSafeSqlColumnName(ColumnName)} {Operator} '{dt:O}'";
            default:
                if (IsNumber(Value))
                {
                    // Numbers go through their string form into decimal and are emitted unquoted;
                    // for example, int 42 with ">" gives "<column> > 42".
                    decimal d = Convert.ToDecimal(Value, CultureInfo.InvariantCulture);
                    return $"{QueryBuilder.GetSafeSqlColumnName(ColumnName)} {Operator} {d.ToString(CultureInfo.InvariantCulture)}";
                }
                string? s = Convert.ToString(Value);
                if (s != null)
                {
                    // Other values are quoted and any single quote is doubled, so it's becomes
                    // 'it''s'.
                    return $"{QueryBuilder.GetSafeSqlColumnName(ColumnName)} {Operator} '{s.Replace("'", "''")}'";
                }
                // Reached only when Convert.ToString returns null for the value.
                return QueryBuilder.GetSafeSqlColumnName(ColumnName) + " " + Operator + " NULL";
        }
    }

    /// <summary>
    /// Tests the boxed value against the built-in numeric types; char, bool and enum values are not
    /// treated as numbers here.
    /// </summary>
    public static bool IsNumber(object value)
    {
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
