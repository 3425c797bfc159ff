/*
 * Turns a list filter's expression group into a SQL where clause, then collects the SQL
 * parameters, variable declarations and assignments that the clause refers to. Each parameter and
 * variable name joins the column name, an optional query number and the expression number. This
 * lets several filters share one command without their names clashing.
 */
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.Data.Core;
using TELTATRO.Data.Core.QueryParameters;
using Microsoft.Data.SqlClient;
using NodaTime;
using System.Data;
using System.Linq.Expressions;

namespace TELTATRO.CRUD.SQL;

public static class WhereClauseExtensions
{
    public static SQLCommandWhereClause GetWhereClause(this DataListItemsFilter dataListItemsFilter, IEnumerable<ColumnInformation> columns)
    {
        // -1 marks a single query, so GetParameters adds no query prefix to the names.
        var whereClause = new SQLCommandWhereClause(-1);
        whereClause.AppendToWhereString(dataListItemsFilter.ExpressionGroup);
        return whereClause;
    }

    public static SQLCommandWhereClause GetWhereClause(this DataListItemsFilter dataListItemsFilter, int queryNumber, IEnumerable<ColumnInformation> columns)
    {
        var whereClause = new SQLCommandWhereClause(queryNumber);
        whereClause.AppendToWhereString(dataListItemsFilter.ExpressionGroup);
        return whereClause;
    }

    public static ParametersAndVariables GetParameters(this SQLCommandWhereClause whereClause)
    {
        var filterParams = new List<SqlParameter>();
        var vars = new List<string>();
        var varsValues = new List<string>();

        // E.g. query 2 gives the prefix _2_, so column Age in expression 3 becomes @Age_Value_2_3;
        // with -1 it is @Age_Value3.
        var queryPrefix = whereClause.QueryNumber == -1 ? string.Empty : $"_{whereClause.QueryNumber}_";

        foreach (var parameterSpecification in whereClause.ParameterSpecifications)
        {
            // Each column gets one parameter named @Column that holds the column name as text,
            // however many expressions use that column.
            if (!filterParams.Exists(x => x.ParameterName == "@" + parameterSpecification.ParameterName))
            {
                filterParams.Add(new SqlParameter("@" + parameterSpecification.ParameterName, parameterSpecification.ColumnName));
            }

            // DateTime values are typed DateTime2 because SqlParameter would otherwise infer the
            // narrower DateTime type, which loses range and fractional-second precision.
            if (parameterSpecification.Value is DateTime)
            {
                filterParams.Add(new SqlParameter($"@{parameterSpecification.ParameterName}_Value{queryPrefix}{parameterSpecification.ExpressionNumber}", SqlDbType.DateTime2) { Value = parameterSpecification.Value });
            }
            else
            {
                filterParams.Add(new SqlParameter($"@{parameterSpecification.ParameterName}_Value{queryPrefix}{parameterSpecification.ExpressionNumber}", parameterSpecification.Value));
            }

            // vars holds declarations such as @Age_ValueVariable_2_3 followed by the column's
            // declared type, and varsValues holds the matching assignment from the value
            // parameter.
            vars.Add($"@{parameterSpecification.ParameterName}_ValueVariable{queryPrefix}{parameterSpecification.ExpressionNumber} {parameterSpecification.DataTypeDeclaration}");
            varsValues.Add($"@{parameterSpecification.ParameterName}_ValueVariable{queryPrefix}{parameterSpecification.ExpressionNumber} = @{parameterSpecification.ParameterName}_Value{queryPrefix}{parameterSpecification.ExpressionNumber}");
        }

        return new ParametersAndVariables(filterParams, vars, varsValues);
    }
}
