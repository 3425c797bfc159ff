/*
 * Turns filter objects into predicates over dictionary rows keyed by column name. The group
 * operator picks OR or AND, and each child expression is translated on its own. The results are
 * then folded into one expression tree by Or/And, which rebind each child to the shared row
 * parameter. Children can also be turned straight into delegates through GetWhereFilter. Both
 * paths cover string equality, integer constant equality and at-least, and integer
 * column-to-column equality and greater-than.
 */
using TELTATRO.Data.Core.QueryParameters;
using System.Linq.Expressions;
using Expression = System.Linq.Expressions.Expression;

namespace TELTATRO.CRUD.InfrastructureForTests
{

    public static class FilterExpressionExtensions
    {
        public static Expression<Func<IDictionary<string, object>, bool>> GetWhereExpression(this DataListItemsFilter dataListItemsFilter)
        {
            Expression<Func<IDictionary<string, object>, bool>>? linqExpression = null;

            // Group operators other than OR and AND match no case, so the result stays null.
            switch (dataListItemsFilter.ExpressionGroup.Operator)
            {
                case "OR":
                    // Seeded with false so that OR-ing adds nothing, which means an empty OR group
                    // matches no row; for two children p1 and p2 the body becomes false | p1(e) |
                    // p2(e).
                    linqExpression = e => false;
                    foreach (var expression in dataListItemsFilter.ExpressionGroup.Expressions)
                    {
                        linqExpression = linqExpression.Or(expression.GetWhereExpression());
                    }
                    break;
                case "AND":
                    // Seeded with true, the neutral value for AND, so an empty AND group matches
                    // every row.
                    linqExpression = e => true;
                    foreach (var expression in dataListItemsFilter.ExpressionGroup.Expressions)
                    {
                        linqExpression = linqExpression.And(expression.GetWhereExpression());
                    }
                    break;
            }

            return linqExpression;
        }

        public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> Source, Expression<Func<T, bool>> Predicate)
        {
            // Each lambda has its own parameter, so the predicate is invoked with the source's
            // parameter to make both bodies read the same row.
            var Inv = Expression.Invoke(Predicate, Source.Parameters.Cast<Expression>());
            // Expression.Or on bool operands is a logical OR that evaluates both sides.
            return Expression.Lambda<Func<T, bool>>(Expression.Or(Source.Body, Inv), Source.Parameters);
        }
        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> Source, Expression<Func<T, bool>> Predicate)
        {
            var Inv = Expression.Invoke(Predicate, Source.Parameters.Cast<Expression>());
            return Expression.Lambda<Func<T, bool>>(Expression.And(Source.Body, Inv), Source.Parameters);
        }

        public static Expression<Func<IDictionary<string, object>, bool>>? GetWhereExpression(this TELTATRO.Data.Core.QueryParameters.Expression expression)
        {
            if (expression is ConstantValueExpression<string> typedExpression)
            {
                if (typedExpression.Operator == "=")
                {
                    // Expression-tree lambdas cannot contain the ?. operator, so null is checked
                    // explicitly, and a null cell yields false.
                    return x => x[typedExpression.ColumnName] != null && x[typedExpression.ColumnName].ToString() == typedExpression.ValueToCompare;
                }
            }
            if (expression is ConstantValueExpression<int> intConstantExpression)
            {
                switch (intConstantExpression.Operator)
                {
                    case "=":
                        // Converting to decimal lets cells holding other numeric types, such as
                        // long 5 or double 5.0, compare equal to int 5.
                        return x => Convert.ToDecimal(x[intConstantExpression.ColumnName]) == (decimal)intConstantExpression.ValueToCompare;
                    case ">=":
                        return x => Convert.ToDecimal(x[intConstantExpression.ColumnName]) >= (decimal)intConstantExpression.ValueToCompare;
                }
            }
            if (expression is ColumnValueExpression<int> intColumnExpression)
            {
                switch (intColumnExpression.Operator)
                {
                    case "=":
                        // Both cells are converted to int, so a string cell "7" compares as 7.
                        return x => Convert.ToInt32(x[intColumnExpression.ColumnName]) == Convert.ToInt32(x[intColumnExpression.ColumnNameToCompare]);
                    case ">":
                        return x => Convert.ToInt32(x[intColumnExpression.ColumnName]) > Convert.ToInt32(x[intColumnExpression.ColumnNameToCompare]);
                }
            }

            // Unsupported expression types or operators yield null.
            return null;
        }

        /// <summary>
        /// Same mapping as GetWhereExpression, but returns delegates that run directly without
        /// building or compiling an expression tree.
        /// </summary>
        public static Func<IDictionary<string, object>, bool>? GetWhereFilter(this TELTATRO.Data.Core.QueryParameters.Expression expression)
        {
            if (expression is ConstantValueExpression<string> typedExpression)
            {
                if (typedExpression.Operator == "=")
                {
                    // Here ?. is allowed, so a null cell becomes a null string and matches only
                    // when ValueToCompare is null.
                    return (IDictionary<string, object> x) => x[typedExpression.ColumnName]?.ToString() == typedExpression.ValueToCompare;
                }
            }
            if (expression is ConstantValueExpression<int> intConstantExpression)
            {
                switch (intConstantExpression.Operator)
                {
                    case "=":
                        return (IDictionary<string, object> x) => Convert.ToDecimal(x[intConstantExpression.ColumnName]) == (decimal)intConstantExpression.ValueToCompare;
                    case ">=":
                        return (IDictionary<string, object> x) => Convert.ToDecimal(x[intConstantExpression.ColumnName]) >= (decimal)intConstantExpression.ValueToCompare;
                }
            }
            if (expression is ColumnValueExpression<int> intColumnExpression)
            {
                switch (intColumnExpression.Operator)
                {
                    case "=":
                        return (IDictionary<string, object> x) => Convert.ToInt32(x[intColumnExpression.ColumnName]) == Convert.ToInt32(x[intColumnExpression.ColumnNameToCompare]);
                    case ">":
                        return (IDictionary<string, object> x) => Convert.ToInt32(x[intColumnExpression.ColumnName]) > Convert.ToInt32(x[intColumnExpression.ColumnNameToCompare]);
                }
            }
            return null;
        }
    }
}
