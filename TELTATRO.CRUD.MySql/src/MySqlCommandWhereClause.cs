/*
 * Builds a WHERE condition as a comma-separated list of quoted literals and @-variable references,
 * walking an ExpressionGroup tree and collecting a ParameterSpecification for each constant
 * comparison. The public AppendToWhereString visits each expression in a group, joining fragments
 * with that group's operator. Nested groups are built in a child instance that shares the
 * expression counter, and are then wrapped in parentheses. Each leaf gets the current expression
 * number, which links its fragment's value variable to its parameter, before the counter advances.
 */
using System;
using System.Collections.Generic;
using TELTATRO.Data.Core.QueryParameters;

namespace TELTATRO.CRUD.MySql;

public class MySqlCommandWhereClause
{
    /// <summary>
    /// Filled in append order, with nested groups' entries merged in after their own leaves.
    /// </summary>
    public ICollection<ParameterSpecification> ParameterSpecifications { get; }
    public string WhereString { get; private set; }
    public int QueryNumber { get; private set; }
    /// <summary>
    /// Starts at 1 and advances once per leaf expression, so each constant's value variable gets a
    /// distinct suffix across all nesting levels.
    /// </summary>
    private int CurrentExpressionNumber { get; set; }

    /// <summary>
    /// The default of -1 means no query-number suffix is added to value variable names.
    /// </summary>
    public MySqlCommandWhereClause(int queryNumber = -1)
    {
        ParameterSpecifications = new List<ParameterSpecification>();
        WhereString = "";
        CurrentExpressionNumber = 1;
        QueryNumber = queryNumber;
    }

    public void AppendToWhereString(ExpressionGroup expressionGroup)
    {
        // A null group or a group with null Expressions leaves WhereString and the parameters
        // unchanged.
        if (expressionGroup?.Expressions == null)
            return;

        foreach (var expression in expressionGroup.Expressions)
        {
            if (expression is ExpressionGroup childExpressionGroup)
            {
                AppendToWhereString(childExpressionGroup, expressionGroup.Operator);
            }
            else
            {
                AppendToWhereString(expression, expressionGroup.Operator);
                // Only leaves advance the counter here; a nested group advances it through the
                // child's copy-back.
                CurrentExpressionNumber++;
            }
        }
    }

    private void AppendToWhereString(Expression expression, string logicalOperator)
    {
        if (expression.GetType().IsGenericType && expression.GetType().GetGenericTypeDefinition() == typeof(ConstantValueExpression<>))
        {
            var columnExpression = expression as ColumnExpression;
            AppendToWhereString(columnExpression.ColumnName, columnExpression.Operator, logicalOperator);
        }
        else if (expression.GetType().IsGenericType && expression.GetType().GetGenericTypeDefinition() == typeof(ColumnValueExpression<>))
        {
            // The dynamic cast picks the generic ColumnValueExpression<T> overload at runtime,
            // inferring T from the actual object.
            AppendToWhereString((dynamic)expression, logicalOperator);
        }
        else
        {
            throw new NotSupportedException($"No handler for expression of type {expression.GetType()}");
        }
        // Runs after the fragment is appended but before the caller increments the counter, so the
        // parameter gets the same number as the fragment's value variable.
        AddToParameterSpecifications(expression);
    }

    private void AddToParameterSpecifications(Expression expression)
    {
        if (expression is ConstantValueExpression<string> constantString)
        {
            // A constant with a type argument not listed here throws, after its fragment has
            // already been added to WhereString.
            ParameterSpecifications.Add(new ParameterSpecification(constantString.ColumnName, constantString.ValueToCompare, "nvarchar(max)", CurrentExpressionNumber));
        }
        else if (expression is ConstantValueExpression<int> constantInt)
        {
            ParameterSpecifications.Add(new ParameterSpecification(constantInt.ColumnName, constantInt.ValueToCompare, "int", CurrentExpressionNumber));
        }
        else if (expression is ConstantValueExpression<DateTime> constantDateTime)
        {
            ParameterSpecifications.Add(new ParameterSpecification(constantDateTime.ColumnName, constantDateTime.ValueToCompare, "datetime2", CurrentExpressionNumber));
        }
        else if (expression is ConstantValueExpression<bool> constantBool)
        {
            ParameterSpecifications.Add(new ParameterSpecification(constantBool.ColumnName, constantBool.ValueToCompare, "bit", CurrentExpressionNumber));
        }
        else if (expression is ConstantValueExpression<decimal> constantDecimal)
        {
            ParameterSpecifications.Add(new ParameterSpecification(constantDecimal.ColumnName, constantDecimal.ValueToCompare, "decimal(38,6)", CurrentExpressionNumber));
        }
        else if (expression.GetType().IsGenericType && expression.GetType().GetGenericTypeDefinition() == typeof(ColumnValueExpression<>))
        {
            return; // column-to-column comparisons need no parameter
        }
        else if (expression is ExpressionGroup)
        {
            return; // already handled in AppendToWhereString()
        }
        else
        {
            throw new NotSupportedException($"MySqlCommandWhereClause.AddToParameterSpecifications(): No handler for expression of type {expression.GetType()}");
        }
    }

    private void AppendToWhereString(ExpressionGroup expressionGroup, string logicalOperator)
    {
        // The child starts from this clause's counter and query number, so the numbering of nested
        // leaves continues without repeats.
        var childWhereClause = new MySqlCommandWhereClause
        {
            CurrentExpressionNumber = CurrentExpressionNumber,
            QueryNumber = this.QueryNumber
        };
        childWhereClause.AppendToWhereString(expressionGroup);
        // An empty child adds nothing, including no empty parentheses.
        if (!string.IsNullOrWhiteSpace(childWhereClause.WhereString))
        {
            var nestedExpression = "'(', " + childWhereClause.WhereString + ", ')'";
            foreach (var parameterSpecification in childWhereClause.ParameterSpecifications)
            {
                ParameterSpecifications.Add(parameterSpecification);
            }

            // Copying the counter back keeps numbering unique for the siblings that follow the
            // group.
            CurrentExpressionNumber = childWhereClause.CurrentExpressionNumber;
            AppendWherePartialToWhereString(nestedExpression, logicalOperator);
        }
    }

    private void AppendToWhereString(string columnName, string @operator, string logicalOperator)
    {
        var queryPostfix = QueryNumber == -1 ? string.Empty : $"_{QueryNumber}_";
        var parameterName = ParameterSpecification.ToParameterName(columnName);
        // For QueryNumber 2 and expression number 3, the value variable ends in _Value_2_3. With
        // the default -1, it ends in _Value3.
        var wherePartial = $"@{parameterName},'{@operator}',QUOTE(@{parameterName}_Value{queryPostfix}{CurrentExpressionNumber})";
        AppendWherePartialToWhereString(wherePartial, logicalOperator);
    }

    private void AppendToWhereString<T>(ColumnValueExpression<T> columnValueExpression, string logicalOperator)
    {
        // Both column names are backtick-quoted inside string literals, and no parameter is
        // produced.
        var wherePartial = $"'`{columnValueExpression.ColumnName}`','{columnValueExpression.Operator}','`{columnValueExpression.ColumnNameToCompare}`'";
        AppendWherePartialToWhereString(wherePartial, logicalOperator);
    }

    private void AppendWherePartialToWhereString(string wherePartial, string logicalOperator)
    {
        if (string.IsNullOrWhiteSpace(WhereString))
        {
            WhereString = wherePartial;
        }
        else
        {
            // Given "A" and the operator AND, the result is "A, ' AND ', B". The operator sits in
            // its own space-padded literal, and the first fragment gets no leading operator.
            WhereString = WhereString + ", ' " + logicalOperator + " ', " + wherePartial;
        }
    }
}
