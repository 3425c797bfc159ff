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
    }
}
