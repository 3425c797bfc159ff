/*
 * Tests GetWhereClause, which turns a DataListItemsFilter into WHERE text for SQL Server plus the
 * parameters that text needs. The text sits inside a string literal of dynamic SQL. Each column
 * name is passed as a parameter and wrapped with quotename between ' + and + ' so it is spliced
 * in. Each constant is bound through a declared ValueVariable that is assigned from a Value
 * parameter. GetParameters returns the assignments, the declarations and the SqlParameters, in
 * that order.
 */
using System.Data;
using TELTATRO.CRUD.SQL;
using TELTATRO.Data.Core.QueryParameters;
using Xunit;

namespace TELTATRO.CRUD.Tests.SqlServer;

public class SqlWhereClauseTests
{
    private static ConstantValueExpression<T> Is<T>(string column, string op, T value) => new() { ColumnName = column, Operator = op, ValueToCompare = value };

    private static DataListItemsFilter Where(string op, params Expression[] expressions) => new() { ExpressionGroup = new ExpressionGroup { Operator = op, Expressions = expressions } };

    [Fact]
    public void A_filter_becomes_a_where_text_with_typed_parameters_named_per_query()
    {
        var since = new DateTime(2024, 5, 1);
        var filter = Where("AND",
            Is("Qty", ">=", 2),
            new ExpressionGroup { Operator = "OR", Expressions = new Expression[] { Is("Customer", "=", "Ann"), Is("Customer", "=", "Bob") } },
            new ColumnValueExpression<int> { ColumnName = "Qty", Operator = "=", ColumnNameToCompare = "Shipped" },
            Is("Created", ">=", since));

        var whereClause = filter.GetWhereClause(Array.Empty<ColumnInformation>());
        // Expressions are numbered in order from 1 to 5. Qty is 1, the two Customer comparisons
        // are 2 and 3, the column-to-column comparison takes 4 without any parameter, and Created
        // is 5. Column names compared with each other are written as quoted literals, not passed
        // as parameters.
        Assert.Equal("' + quotename(@Qty) + ' >= @Qty_ValueVariable1"
            + " AND (' + quotename(@Customer) + ' = @Customer_ValueVariable2 OR ' + quotename(@Customer) + ' = @Customer_ValueVariable3)"
            + " AND ' + quotename('Qty') + ' = ' + quotename('Shipped') + '"
            + " AND ' + quotename(@Created) + ' >= @Created_ValueVariable5", whereClause.WhereString);

        var (values, declarations, parameters) = whereClause.GetParameters();
        Assert.Equal(new[] { "@Qty_ValueVariable1 = @Qty_Value1", "@Customer_ValueVariable2 = @Customer_Value2", "@Customer_ValueVariable3 = @Customer_Value3", "@Created_ValueVariable5 = @Created_Value5" }, values);
        // Each declared type follows the constant's type: int maps to int, string to nvarchar(max)
        // and DateTime to datetime2.
        Assert.Equal(new[] { "@Qty_ValueVariable1 int", "@Customer_ValueVariable2 nvarchar(max)", "@Customer_ValueVariable3 nvarchar(max)", "@Created_ValueVariable5 datetime2" }, declarations);
        // Each column-name parameter appears once, before its first value, even though Customer is
        // compared twice.
        Assert.Equal(new (string, object)[] { ("@Qty", "Qty"), ("@Qty_Value1", 2), ("@Customer", "Customer"), ("@Customer_Value2", "Ann"), ("@Customer_Value3", "Bob"), ("@Created", "Created"), ("@Created_Value5", since) },
            parameters.Select(p => (p.ParameterName, p.Value)));
        Assert.Equal(SqlDbType.DateTime2, parameters.Last().SqlDbType);

        // A query number keeps the names of the filters of one UNION ALL apart.
        var second = Where("AND", Is("Price", "<", 9.5m), Is("Active", "=", true)).GetWhereClause(2, Array.Empty<ColumnInformation>());
        Assert.Equal("' + quotename(@Price) + ' < @Price_ValueVariable_2_1 AND ' + quotename(@Active) + ' = @Active_ValueVariable_2_2", second.WhereString);
        var (secondValues, secondDeclarations, secondParameters) = second.GetParameters();
        Assert.Equal(new[] { "@Price_ValueVariable_2_1 = @Price_Value_2_1", "@Active_ValueVariable_2_2 = @Active_Value_2_2" }, secondValues);
        // decimal is declared as decimal(38,6) and bool as bit.
        Assert.Equal(new[] { "@Price_ValueVariable_2_1 decimal(38,6)", "@Active_ValueVariable_2_2 bit" }, secondDeclarations);
        Assert.Equal(new[] { "@Price", "@Price_Value_2_1", "@Active", "@Active_Value_2_2" }, secondParameters.Select(p => p.ParameterName));

        // Names with markers are named in valid parameter names; the column-name parameter keeps the marked name.
        var marked = Where("AND", Is("Salary<3,5>", ">", 20)).GetWhereClause(Array.Empty<ColumnInformation>());
        // Each of <, the comma and > becomes an underscore, so Salary<3,5> turns into Salary_3_5_.
        // The value suffix then adds another underscore, which gives the double one.
        Assert.Equal("' + quotename(@Salary_3_5_) + ' > @Salary_3_5__ValueVariable1", marked.WhereString);
        Assert.Equal(new (string, object)[] { ("@Salary_3_5_", "Salary<3,5>"), ("@Salary_3_5__Value1", 20) }, marked.GetParameters().SqlParameters.Select(p => (p.ParameterName, p.Value)));
    }

    [Fact]
    public void Empty_filters_quoted_column_names_and_unsupported_expressions()
    {
        var empty = new DataListItemsFilter().GetWhereClause(Array.Empty<ColumnInformation>());
        // An empty filter gives empty text and no parameters, so the query gets no condition.
        Assert.Equal("", empty.WhereString);
        Assert.Empty(empty.GetParameters().SqlParameters);

        // Column names compared with each other sit in string literals, so their quotes are doubled.
        var quoted = Where("AND", new ColumnValueExpression<int> { ColumnName = "O'Brien", Operator = "<", ColumnNameToCompare = "Max" }).GetWhereClause(Array.Empty<ColumnInformation>());
        Assert.Equal("' + quotename('O''Brien') + ' < ' + quotename('Max') + '", quoted.WhereString);

        // A long constant has no type mapping and is refused. A string ColumnValueExpression is
        // accepted because it binds no value.
        Assert.Throws<NotSupportedException>(() => Where("AND", Is("Qty", "=", 2L)).GetWhereClause(Array.Empty<ColumnInformation>()));
        Assert.Equal("' + quotename('A') + ' = ' + quotename('B') + '", Where("AND", new ColumnValueExpression<string> { ColumnName = "A", Operator = "=", ColumnNameToCompare = "B" }).GetWhereClause(Array.Empty<ColumnInformation>()).WhereString);
    }
}
