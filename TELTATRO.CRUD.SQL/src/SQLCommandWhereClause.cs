/*
 * Builds the condition part of a dynamic T-SQL statement from an expression tree, and records for
 * each compared value a parameter specification with its SQL Server type. WhereString holds T-SQL
 * string-concatenation text in which column names are spliced in through quotename over a
 * column-name parameter, values appear as variables, and literal parts stay open for the caller to
 * wrap in quotes. The public AppendToWhereString walks each group in order, joining members with
 * that group's operator; nested groups are built in a child clause, parenthesized and merged back.
 * Leaf expressions are numbered from 1 by CurrentExpressionNumber, which flows through nested
 * groups, and a QueryNumber other than -1 is added to variable names so that several clauses can
 * share one command.
 */
using System;
using System.Collections.Generic;
using TELTATRO.Data.Core.QueryParameters;

namespace TELTATRO.CRUD.SQL
{
    public class SQLCommandWhereClause
    {
        /// <summary>
        /// Appended in tree order, nested groups included, and never cleared.
        /// </summary>
        public ICollection<ParameterSpecification> ParameterSpecifications { get; }

        /// <summary>
        /// Stays empty (or whitespace) when no group produced a condition, which callers check
        /// before using it.
        /// </summary>
        public string WhereString { get; private set; }
        public int QueryNumber { get; private set; }
        /// <summary>
        /// Advanced only after a leaf expression's text and specification are both added, so both
        /// carry the same number.
        /// </summary>
        private int CurrentExpressionNumber { get; set; }

        /// <summary>
        /// A query number of -1, the default, keeps variable names free of a query suffix.
        /// </summary>
        public SQLCommandWhereClause(int queryNumber = -1)
        {
            ParameterSpecifications = new List<ParameterSpecification>();
            WhereString = "";
            CurrentExpressionNumber = 1;
            QueryNumber = queryNumber;
        }

        public void AppendToWhereString(ExpressionGroup expressionGroup)
        {
            // A null group or expression list contributes nothing.
            if (expressionGroup?.Expressions == null) return;

            foreach (var expression in expressionGroup.Expressions)
            {
                // Nested groups leave numbering to the leaves they contain.
                if (expression is ExpressionGroup childExpressionGroup)
                {
                    AppendToWhereString(childExpressionGroup, expressionGroup.Operator);
                }
                else
                {
                    AppendToWhereString(expression, expressionGroup.Operator);
                    CurrentExpressionNumber++;
                }
            }
        }

        private void AppendToWhereString(Expression expression, string logicalOperator)
        {
            // Matching is on the open generic definition, so any T is accepted here; other
            // expression types throw before anything is added.
            if (expression.GetType().IsGenericType && expression.GetType().GetGenericTypeDefinition() == typeof(ConstantValueExpression<>))
            {
                // Name and operator are read through ColumnExpression, which the constant
                // expression must be for this cast to yield a value.
                var columnExpression = expression as ColumnExpression;
                AppendToWhereString(columnExpression.ColumnName, columnExpression.Operator, logicalOperator);
            }
            else if (expression.GetType().IsGenericType && expression.GetType().GetGenericTypeDefinition() == typeof(ColumnValueExpression<>))
            {
                // The dynamic cast binds at run time to the generic ColumnValueExpression<T>
                // overload with the real T.
                AppendToWhereString((dynamic)expression, logicalOperator);
            }
            else
            {
                throw new NotSupportedException($"No handler for expression of type {expression.GetType()}");
            }
            // Runs before the caller increments the counter, so the specification's number matches
            // the variable just written.
            AddToParameterSpecifications(expression);
        }

        private void AddToParameterSpecifications(Expression expression)
        {
            // Five constant types are handled, each with a fixed SQL Server type text; a constant
            // of any other type reaches the exception below after its text has already been
            // appended.
            if (expression is ConstantValueExpression<string> stringParameter)
            {
                ParameterSpecifications.Add(new ParameterSpecification(stringParameter.ColumnName, stringParameter.ValueToCompare, "nvarchar(max)", CurrentExpressionNumber));
            }
            else if (expression is ConstantValueExpression<int> intParameter)
            {
                ParameterSpecifications.Add(new ParameterSpecification(intParameter.ColumnName, intParameter.ValueToCompare, "int", CurrentExpressionNumber));
            }
            else if (expression is ConstantValueExpression<DateTime> dateTimeParameter)
            {
                ParameterSpecifications.Add(new ParameterSpecification(dateTimeParameter.ColumnName, dateTimeParameter.ValueToCompare, "datetime2", CurrentExpressionNumber));
            }
            else if (expression is ConstantValueExpression<bool> boolParameter)
            {
                ParameterSpecifications.Add(new ParameterSpecification(boolParameter.ColumnName, boolParameter.ValueToCompare, "bit", CurrentExpressionNumber));
            }
            else if (expression is ConstantValueExpression<decimal> decimalParameter)
            {
                ParameterSpecifications.Add(new ParameterSpecification(decimalParameter.ColumnName, decimalParameter.ValueToCompare, "decimal(38,6)", CurrentExpressionNumber));
            }
            else if (expression.GetType().IsGenericType && expression.GetType().GetGenericTypeDefinition() == typeof(ColumnValueExpression<>))
            {
                // no parameters to append
            }
            else if (expression is ExpressionGroup)
            {
                // no parameters to append as does not have direct column expression
            }
            else
            {
                throw new NotSupportedException($"SQLCommandWhereClause.AddToParameterSpecifications(): No handler for expression of type {expression.GetType()}");
            }
        }

        /// <summary>
        /// The child clause starts at the current number with the same query number. Example:
        /// inside an AND group after one leaf, a nested (A = x OR B = y) uses numbers 2 and 3, the
        /// parent resumes at 4, and "AND (… OR …)" is appended.
        /// </summary>
        private void AppendToWhereString(ExpressionGroup expressionGroup, string logicalOperator)
        {
            var whereClause = new SQLCommandWhereClause { CurrentExpressionNumber = CurrentExpressionNumber, QueryNumber = QueryNumber };
            whereClause.AppendToWhereString(expressionGroup);
            // An empty nested group changes nothing here: no parentheses, no specifications, no
            // counter change.
            if (!string.IsNullOrWhiteSpace(whereClause.WhereString))
            {
                var whereClausePartial = $"({whereClause.WhereString})";
                foreach (var parameterSpecification in whereClause.ParameterSpecifications)
                {
                    ParameterSpecifications.Add(parameterSpecification);
                }

                // Taking back the child's counter keeps later expressions from reusing its
                // numbers.
                CurrentExpressionNumber = whereClause.CurrentExpressionNumber;
                AppendWherePartialToWhereString(whereClausePartial, logicalOperator);
            }
        }

        private void AppendToWhereString(string columnName, string @operator, string logicalOperator)
        {
            var queryNumberString = QueryNumber == -1 ? string.Empty : $"_{QueryNumber}_";
            // Characters other than letters, digits and '_' become '_' so that the name is valid
            // in a parameter name, matching ParameterSpecification.ParameterName.
            var parameterName = ParameterSpecification.ToParameterName(columnName);
            // Example: column "Unit Price", operator ">", query -1, expression 5 give "' +
            // quotename(@Unit_Price) + ' > @Unit_Price_ValueVariable5"; with query 2 the variable
            // is @Unit_Price_ValueVariable_2_5.
            var wherePartial = $"' + quotename(@{parameterName}) + ' {@operator} @{parameterName}_ValueVariable{queryNumberString}{CurrentExpressionNumber}";
            AppendWherePartialToWhereString(wherePartial, logicalOperator);
        }

        private void AppendToWhereString<T>(ColumnValueExpression<T> columnValueExpression, string logicalOperator)
        {
            // The names go into T-SQL string literals, so single quotes are doubled, e.g. O'Brien
            // becomes 'O''Brien'.
            var columnName = columnValueExpression.ColumnName?.Replace("'", "''");
            var columnNameToCompare = columnValueExpression.ColumnNameToCompare?.Replace("'", "''");
            // Starts by closing the literal left open before it and ends by opening a new one, so
            // the concatenation stays well formed for whatever follows.
            var wherePartial = $"' + quotename('{columnName}') + ' {columnValueExpression.Operator} ' + quotename('{columnNameToCompare}') + '";
            AppendWherePartialToWhereString(wherePartial, logicalOperator);
        }

        /// <summary>
        /// The first fragment is taken as is; each later one is joined with the logical operator of
        /// the group it came from, e.g. "X AND Y".
        /// </summary>
        private void AppendWherePartialToWhereString(string wherePartial, string logicalOperator)
        {
            if (string.IsNullOrWhiteSpace(WhereString))
            {
                WhereString = wherePartial;
            }
            else
            {
                WhereString += " " + logicalOperator + " " + wherePartial;
            }
        }
    }
}
