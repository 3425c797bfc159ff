/*
 * Builds MySQL WHERE clauses from a list filter's expression group and produces the matching
 * command parameters. Each clause carries an optional query number and a list of
 * ParameterSpecification entries. GetMySqlParameters turns those entries into a name parameter per
 * column and a value parameter per expression.
 */
using TELTATRO.CRUD.Core.QueryParameters;
using TELTATRO.Data.Core.QueryParameters;
using MySqlConnector;
using System.Collections.Generic;
using System.Data;
using System;
using System.Data.Common;

namespace TELTATRO.CRUD.MySql;

/// <summary>
/// One filter condition: its column, value, declared type and the expression number that keeps its
/// value parameter name distinct.
/// </summary>
public class ParameterSpecification
{
    public string ColumnName { get; }
    public object Value { get; }
    public string DataTypeDeclaration { get; }
    public int ExpressionNumber { get; }

    public ParameterSpecification(string columnName, object value, string dataTypeDeclaration, int expressionNumber)
    {
        ColumnName = columnName;
        Value = value;
        DataTypeDeclaration = dataTypeDeclaration;
        ExpressionNumber = expressionNumber;
    }
}

public static class WhereClauseExtensions
{
    public static MySqlCommandWhereClause GetWhereClause(this DataListItemsFilter dataListItemsFilter,
        IEnumerable<ColumnInformation> columns)
    {
        // A query number of -1 means none, so GetMySqlParameters leaves the number segment out of
        // the value parameter names.
        MySqlCommandWhereClause whereClause = new(-1);
        whereClause.AppendToWhereString(dataListItemsFilter.ExpressionGroup);
        return whereClause;
    }

    /// <summary>
    /// Every value parameter name from this clause carries queryNo, which keeps names apart when
    /// several clauses feed one command.
    /// </summary>
    public static MySqlCommandWhereClause GetWhereClause(this DataListItemsFilter dataListItemsFilter, int queryNo,
        IEnumerable<ColumnInformation> columns)
    {
        MySqlCommandWhereClause whereClause = new(queryNo);
        whereClause.AppendToWhereString(dataListItemsFilter.ExpressionGroup);
        return whereClause;
    }


    public static IEnumerable<MySqlParameter> GetMySqlParameters(this MySqlCommandWhereClause whereClause)
    {
        List<MySqlParameter> outMySqlParameters = new();

        // With query number 2, column Age and expression 3, the name is @Age_Value_2_3. With -1 it
        // is @Age_Value3.
        string queryNo = whereClause.QueryNumber == -1 ? string.Empty : $"_{whereClause.QueryNumber}_";

        foreach (var parameterSpecification in whereClause.ParameterSpecifications)
        {
            // A column used by several expressions gets a single @Column parameter, whose value is
            // the column name itself.
            if (!outMySqlParameters.Exists(x => x.ParameterName == "@" + parameterSpecification.ColumnName))
            {
                outMySqlParameters.Add(new MySqlParameter("@" + parameterSpecification.ColumnName,
                    parameterSpecification.ColumnName));
            }

            // DateTime values get a separately built parameter whose Value is assigned after
            // construction.
            if (parameterSpecification.Value is DateTime)
            {
                outMySqlParameters.Add(new MySqlParameter(
                    $"@{parameterSpecification.ColumnName}_Value{queryNo}{parameterSpecification.ExpressionNumber}",
                    SqlDbType.DateTime2)
                {
                    Value = parameterSpecification.Value
                });
            }
            else
            {
                outMySqlParameters.Add(new MySqlParameter(
                    $"@{parameterSpecification.ColumnName}_Value{queryNo}{parameterSpecification.ExpressionNumber}",
                    parameterSpecification.Value));
            }
        }

        return outMySqlParameters;
    }
}
