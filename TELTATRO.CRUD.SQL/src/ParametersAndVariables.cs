using System.Collections.Generic;
using Microsoft.Data.SqlClient;

namespace TELTATRO.CRUD.SQL
{
    public class ParametersAndVariables
    {
        public IEnumerable<SqlParameter> SqlParameters { get; }
        public IEnumerable<string> VariablesDeclaration { get; }
        public IEnumerable<string> VariablesValues { get; }

        public ParametersAndVariables(IEnumerable<SqlParameter> sqlParameters, IEnumerable<string> variablesDeclaration, IEnumerable<string> variablesValues)
        {
            SqlParameters = sqlParameters;
            VariablesDeclaration = variablesDeclaration;
            VariablesValues = variablesValues;
        }

        /// <summary>
        /// Gives the parts in the order the data source takes them: the assignments passed to
        /// sp_executesql, the declarations joined into @ExecParams, and the parameters of the command.
        /// </summary>
        public void Deconstruct(out IEnumerable<string> variablesValues, out IEnumerable<string> variablesDeclaration, out IEnumerable<SqlParameter> sqlParameters)
        {
            variablesValues = VariablesValues;
            variablesDeclaration = VariablesDeclaration;
            sqlParameters = SqlParameters;
        }
    }
}
