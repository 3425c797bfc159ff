// Stand-in for the maker's TELTATRO.Data.Core (QueryParameters filter expressions), which is not
// available. Written from how the callers in this repo use it (the where-clause builders of 001
// and 004, and 002's FilterExpressionExtensions); only the members they use.
//
// The types are plain classes with settable properties and parameterless constructors, so
// Newtonsoft.Json can round-trip a filter; Expression is abstract, so an Expression[] needs
// TypeNameHandling.Auto (which the repo's JsonExtensions sets) to keep each item's type.
namespace TELTATRO.Data.Core.QueryParameters
{
    /// <summary>One node of a filter: a group of expressions or a comparison on a column.</summary>
    public abstract class Expression
    {
    }

    /// <summary>
    /// Joins its expressions with Operator, a logical operator such as "AND" or "OR". An expression
    /// may itself be a group, which the where-clause builders put in parentheses.
    /// </summary>
    public class ExpressionGroup : Expression
    {
        public string Operator { get; set; } = "AND";

        public Expression[] Expressions { get; set; } = Array.Empty<Expression>();
    }

    /// <summary>A comparison whose left side is the column ColumnName; Operator is e.g. "=", "&gt;=".</summary>
    public abstract class ColumnExpression : Expression
    {
        public string ColumnName { get; set; }

        public string Operator { get; set; }
    }

    /// <summary>Compares the column with the constant ValueToCompare, e.g. Price &gt;= 10.</summary>
    public class ConstantValueExpression<T> : ColumnExpression
    {
        public T ValueToCompare { get; set; }
    }

    /// <summary>
    /// Compares the column with another column of the same row, ColumnNameToCompare, e.g.
    /// Shipped &gt; Ordered. T is the type of the compared columns.
    /// </summary>
    public class ColumnValueExpression<T> : ColumnExpression
    {
        public string ColumnNameToCompare { get; set; }
    }
}
