/*
 * Builds the condition part of a dynamic T-SQL statement from an expression tree, along with a
 * typed parameter specification for each compared value. WhereString is a piece of a T-SQL string
 * concatenation: column names come in through quotename over a column-name parameter, values
 * appear as variable names, and its literal parts are left open so that a caller can wrap it in
 * quotes. The public AppendToWhereString walks a group's members in order and joins them with that
 * group's operator. Nested groups are built in a child clause and wrapped in parentheses.
 * CurrentExpressionNumber numbers every non-group expression and is carried into and back out of
 * nested groups, and QueryNumber, unless it is -1, is added to each variable name so that several
 * clauses can share one command.
 */
namespace TELTATRO.CRUD.SQL
{
    using System;
    using System.Collections.Generic;
    using TELTATRO.Data.Core.QueryParameters;

    public class SQLCommandWhereClause
    {
        /// <summary>
        /// Filled in the order expressions are met in the tree, nested ones included; nothing
        /// removes entries, so a clause reused for a second group keeps the first group's
        /// specifications.
        /// </summary>
        public ICollection<ParameterSpecification> ParameterSpecifications { get; }

        /// <summary>
        /// Starts empty; text that stays empty or whitespace means the group produced no condition,
        /// and callers test for that.
        /// </summary>
        public string WhereString { get; private set; }

        public int QueryNumber { get; private set; }

        /// <summary>
        /// Starts at 1 and goes up by one after each leaf expression, once its text and
        /// specification have both been added, so the variable name in the text and the
        /// specification's ExpressionNumber match.
        /// </summary>
        private int CurrentExpressionNumber { get; set; }

        /// <summary>
        /// The default of -1 leaves the query number out of variable names altogether.
        /// </summary>
        public SQLCommandWhereClause(int queryNumber = -1)
        {
            this.ParameterSpecifications = new List<ParameterSpecification>();
            this.WhereString = "";
            this.CurrentExpressionNumber = 1;
            this.QueryNumber = queryNumber;
        }

        public void AppendToWhereString(ExpressionGroup expressionGroup)
        {
            // A null group or a null expression list adds nothing and leaves the counter
            // unchanged.
            if (expressionGroup?.Expressions == null)
            {
                return;
            }

            foreach (var expression in expressionGroup.Expressions)
            {
                // A nested group does not advance the counter itself; only the leaf expressions
                // inside it do.
                if (expression is ExpressionGroup innerExpressionGroup)
                {
                    this.AppendToWhereString(innerExpressionGroup, expressionGroup.Operator);
                }
                else
                {
                    this.AppendToWhereString(expression, expressionGroup.Operator);
                    this.CurrentExpressionNumber++;
                }
            }
        }

        private void AppendToWhereString(Expression expression, string logicalOperator)
        {
            // Only the open generic definition is compared, so ConstantValueExpression<T> for any
            // T gets a column-against-value fragment and ColumnValueExpression<T> a
            // column-against-column one; any other type throws before text or parameters are
            // added.
            Type type = expression.GetType();
            if (type.IsGenericType
                && type.GetGenericTypeDefinition() == typeof(ConstantValueExpression<>))
            {
                // Column name and operator are read through ColumnExpression, which the constant
                // expression has to be for this cast to give a non-null value.
                var columnExpression = expression as ColumnExpression;
                this.AppendToWhereString(columnExpression.ColumnName, columnExpression.Operator, logicalOperator);
            }
            else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(ColumnValueExpression<>))
            {
                // The dynamic cast has the runtime pick the generic ColumnValueExpression<T>
                // overload with the expression's real T.
                this.AppendToWhereString((dynamic)expression, logicalOperator);
            }
            else
            {
                throw new NotSupportedException($"No handler for expression of type {type}");
            }

            // Runs after the text is appended and before the caller advances the counter, so the
            // specification carries the same number as the variable in the text.
            this.AddToParameterSpecifications(expression);
        }

        private void AddToParameterSpecifications(Expression expression)
        {
            // Only string, int, DateTime, bool and decimal constants get a specification, each
            // with a fixed SQL Server type text; a constant of another type, such as long, reaches
            // the exception below after its text was already appended.
            if (expression is ConstantValueExpression<string> constantStringExpression)
            {
                this.ParameterSpecifications.Add(
                    new ParameterSpecification(
                        constantStringExpression.ColumnName,
                        constantStringExpression.ValueToCompare,
                        "nvarchar(max)",
                        this.CurrentExpressionNumber));
            }
            else if (expression is ConstantValueExpression<int> constantIntExpression)
            {
                this.ParameterSpecifications.Add(
                    new ParameterSpecification(
                        constantIntExpression.ColumnName,
                        constantIntExpression.ValueToCompare,
                        "int",
                        this.CurrentExpressionNumber));
            }
            else if (expression is ConstantValueExpression<DateTime> constantDateTimeExpression)
            {
                this.ParameterSpecifications.Add(
                    new ParameterSpecification(
                        constantDateTimeExpression.ColumnName,
                        constantDateTimeExpression.ValueToCompare,
                        "datetime2",
                        this.CurrentExpressionNumber));
            }
            else if (expression is ConstantValueExpression<bool> constantBoolExpression)
            {
                this.ParameterSpecifications.Add(
                    new ParameterSpecification(
                        constantBoolExpression.ColumnName,
                        constantBoolExpression.ValueToCompare,
                        "bit",
                        this.CurrentExpressionNumber));
            }
            else if (expression is ConstantValueExpression<decimal> constantDecimalExpression)
            {
                this.ParameterSpecifications.Add(
                    new ParameterSpecification(
                        constantDecimalExpression.ColumnName,
                        constantDecimalExpression.ValueToCompare,
                        "decimal(38,6)",
                        this.CurrentExpressionNumber));
            }
            else
            {
                Type type = expression.GetType();
                if (type.IsGenericType
                    && type.GetGenericTypeDefinition() == typeof(ColumnValueExpression<>))
                {
                    // Ignore column value expressions because they do not have parameters.
                    return;
                }

                if (!(expression is ExpressionGroup))
                {
                    throw new NotSupportedException($"SQLCommandWhereClause.AddToParameterSpecifications(): No handler for expression of type {type}");
                }
            }
        }

        /// <summary>
        /// The nested group is built in a child clause that starts at the current number and shares
        /// QueryNumber. Example: in an AND group whose first leaf used number 1, a nested (A = x OR
        /// B = y) uses 2 and 3, the parent then continues at 4, and the text becomes "… AND (… OR
        /// …)".
        /// </summary>
        private void AppendToWhereString(ExpressionGroup expressionGroup, string logicalOperator)
        {
            var innerWhereClause = new SQLCommandWhereClause()
            {
                CurrentExpressionNumber = this.CurrentExpressionNumber,
                QueryNumber = this.QueryNumber,
            };

            innerWhereClause.AppendToWhereString(expressionGroup);

            // A nested group that yields no text leaves this clause's text, specifications and
            // counter untouched.
            if (!string.IsNullOrWhiteSpace(innerWhereClause.WhereString))
            {
                string clause = "(" + innerWhereClause.WhereString + ")";
                foreach (var item in innerWhereClause.ParameterSpecifications)
                {
                    this.ParameterSpecifications.Add(item);
                }

                // The counter is taken back so that expressions after the nested group do not
                // reuse its numbers.
                this.CurrentExpressionNumber = innerWhereClause.CurrentExpressionNumber;
                this.AppendWherePartialToWhereString(clause, logicalOperator);
            }
        }

        private void AppendToWhereString(string columnName, string @operator, string logicalOperator)
        {
            string queryNumberString = this.QueryNumber == -1 ? string.Empty : $"_{this.QueryNumber}_";
            string clause =
                $"' + quotename(@{columnName}) + ' {@operator} @{columnName}_ValueVariable{queryNumberString}{this.CurrentExpressionNumber}";
            this.AppendWherePartialToWhereString(clause, logicalOperator);
        }

        private void AppendToWhereString<T>(ColumnValueExpression<T> columnValueExpression, string logicalOperator)
        {
            // Since we can't actually parameterize columns, we need to treat this the same as AppendToWhereString(columnName, @operator, logicalOperator).
            string columnName = columnValueExpression.ColumnName?.Replace("'", "''");
            // Both names are put inside T-SQL string literals, so each single quote is doubled:
            // O'Brien becomes quotename('O''Brien').
            string columnNameToCompare = columnValueExpression.ColumnNameToCompare?.Replace("'", "''");
            // The fragment opens by closing the literal left open before it and ends with "+ '" to
            // open a new one, so the next fragment or the caller's closing quote follows on.
            string clause =
                $"' + quotename('{columnName}') + ' {columnValueExpression.Operator} ' + quotename('{columnNameToCompare}') + '";
            this.AppendWherePartialToWhereString(clause, logicalOperator);
        }

        /// <summary>
        /// The first fragment stands alone; each later one is joined with the operator of the group
        /// that holds it, giving for example "X OR Y".
        /// </summary>
        private void AppendWherePartialToWhereString(string wherePartial, string logicalOperator)
        {
            if (string.IsNullOrWhiteSpace(this.WhereString))
            {
                this.WhereString = wherePartial;
            }
            else
            {
                this.WhereString = this.WhereString + " " + logicalOperator + " " + wherePartial;
            }
        }
    }
}
