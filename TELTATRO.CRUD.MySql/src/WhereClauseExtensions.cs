/*
 * Turns a data-list filter into a MySqlCommandWhereClause and then into MySqlParameters. The where
 * clause is built from the filter's expression group. A query number of -1 marks a single query,
 * and any other number is added to the value-parameter names so several queries can share one
 * command. For each specification, one parameter holds the quoted column name, added once per
 * column, and a second holds the value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using TELTATRO.CRUD.Core;
using TELTATRO.Data.Core.QueryParameters;
using MySqlConnector;

namespace TELTATRO.CRUD.MySql
{
    public static class WhereClauseExtensions
    {
        public static MySqlCommandWhereClause GetWhereClause(this DataListItemsFilter dataListItemsFilter, IEnumerable<ColumnInformation> columns)
        {
            var mySqlCommandWhereClause = new MySqlCommandWhereClause(-1);
            mySqlCommandWhereClause.AppendToWhereString(dataListItemsFilter.ExpressionGroup);

            return mySqlCommandWhereClause;
        }

        public static MySqlCommandWhereClause GetWhereClause(this DataListItemsFilter dataListItemsFilter, int queryNo, IEnumerable<ColumnInformation> columns)
        {
            var mySqlCommandWhereClause = new MySqlCommandWhereClause(queryNo);
            mySqlCommandWhereClause.AppendToWhereString(dataListItemsFilter.ExpressionGroup);

            return mySqlCommandWhereClause;
        }

        public static IEnumerable<MySqlParameter> GetMySqlParameters(this MySqlCommandWhereClause whereClause)
        {
            var mySqlParameters = new List<MySqlParameter>();
            // Example: QueryNumber 2 and ExpressionNumber 3 on column Price give
            // "@Price_Value_2_3"; with -1 the name is "@Price_Value3".
            var queryModifier = whereClause.QueryNumber == -1 ? string.Empty : $"_{whereClause.QueryNumber}_";

            foreach (var parameterSpecification in whereClause.ParameterSpecifications)
            {
                // Several expressions on the same column share one column-name parameter, but each
                // still gets its own value parameter.
                if (!mySqlParameters.Exists(x => x.ParameterName == "@" + parameterSpecification.ParameterName))
                {
                    mySqlParameters.Add(new MySqlParameter($"@{parameterSpecification.ParameterName}", MySqlIdentifierHelper.EscapeColumnOrTableName(parameterSpecification.ColumnName)));
                }

                // DateTime values take a separate path, with the value set through the object
                // initializer.
                if (parameterSpecification.Value is DateTime)
                {
                    mySqlParameters.Add(new MySqlParameter($"@{parameterSpecification.ParameterName}_Value{queryModifier}{parameterSpecification.ExpressionNumber}", SqlDbType.DateTime2) { Value = parameterSpecification.Value });

                }
                else
                {
                    mySqlParameters.Add(new MySqlParameter($"@{parameterSpecification.ParameterName}_Value{queryModifier}{parameterSpecification.ExpressionNumber}", parameterSpecification.Value));
                }
            }

            return mySqlParameters;
        }

    }
}
