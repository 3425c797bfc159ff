/*
 * Builds SQL where clauses from a list filter and collects the SqlParameters, variable
 * declarations and assignments the clause needs. GetWhereClause feeds the filter's expression
 * group into a new SQLCommandWhereClause. GetParameters then reads the clause's
 * ParameterSpecifications and QueryNumber to name everything.
 */
using TELTATRO.Data.Core.QueryParameters;
using Microsoft.Data.SqlClient;

namespace TELTATRO.CRUD.SQL;

public static class WhereClauseExtensions
{
	public static SQLCommandWhereClause GetWhereClause(
		this DataListItemsFilter dataListItemsFilter,
		IEnumerable<ColumnInformation> columns
	)
	{
		// -1 marks a clause with no query number, so GetParameters leaves the name suffix empty.
		var whereClause = new SQLCommandWhereClause(-1);
		whereClause.AppendToWhereString(dataListItemsFilter.ExpressionGroup);
		return whereClause;
	}
    
	public static SQLCommandWhereClause GetWhereClause(
		this DataListItemsFilter dataListItemsFilter,
		int queryNumber, IEnumerable<ColumnInformation> columns
	)
	{
		var whereClause = new SQLCommandWhereClause(queryNumber);
		whereClause.AppendToWhereString(dataListItemsFilter.ExpressionGroup);
		return whereClause;
	}

	public static ParametersAndVariables GetParameters(this SQLCommandWhereClause whereClause)
	{
		var parameters = new List<SqlParameter>();
		var variables = new List<string>();
		var assigmentOfParameters = new List<string>();
        
		// The suffix keeps names distinct per query number. For column Age, query 2 and expression
		// 3 it gives @Age_Value_2_3 and @Age_ValueVariable_2_3; with query -1 it gives
		// @Age_Value3.
		var variableInformation = whereClause.QueryNumber == -1
			? string.Empty
			: $"_{whereClause.QueryNumber}_";
        
		foreach (var parameterSpecification in whereClause.ParameterSpecifications)
		{
			// Only one @Column parameter is added per column, holding the column name as its
			// value, even when several expressions use that column.
			if (!parameters.Exists(x => x.ParameterName == "@" + parameterSpecification.ColumnName))
			{
				parameters.Add(new SqlParameter("@" + parameterSpecification.ColumnName,
					parameterSpecification.ColumnName));
			}

			// The type is set to DateTime2 explicitly, since SqlParameter would infer
			// SqlDbType.DateTime from a DateTime value.
			if (parameterSpecification.Value is DateTime)
			{
				parameters.Add(new SqlParameter(
					$"@{parameterSpecification.ColumnName}_Value{variableInformation}{parameterSpecification.ExpressionNumber}",
					System.Data.SqlDbType.DateTime2)
				{
					Value = parameterSpecification.Value
				});
			}
			else
			{
				parameters.Add(new SqlParameter(
					$"@{parameterSpecification.ColumnName}_Value{variableInformation}{parameterSpecification.ExpressionNumber}",
					parameterSpecification.Value));
			}

			// The declaration and assignment copy each value parameter into a SQL variable of the
			// declared data type.
			variables.Add(
				$"@{parameterSpecification.ColumnName}_ValueVariable{variableInformation}{parameterSpecification.ExpressionNumber} {parameterSpecification.DataTypeDeclaration}");
			assigmentOfParameters.Add(
				$"@{parameterSpecification.ColumnName}_ValueVariable{variableInformation}{parameterSpecification.ExpressionNumber} = @{parameterSpecification.ColumnName}_Value{variableInformation}{parameterSpecification.ExpressionNumber}");
		}

		var parametersAndVariables = new ParametersAndVariables(parameters, variables, assigmentOfParameters);
		return parametersAndVariables;
	}
}
