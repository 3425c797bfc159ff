/*
 * Immutable bundle of SqlParameter objects plus two string sequences for variable declarations and
 * variable values, all stored as given. A lazily built sequence is therefore evaluated again each
 * time a caller enumerates it.
 */
namespace TELTATRO.CRUD.SQL
{
    using System.Collections.Generic;
    using Microsoft.Data.SqlClient;

    public class ParametersAndVariables
    {
        public ParametersAndVariables(
            IEnumerable<SqlParameter> sqlParameters,
            IEnumerable<string> variablesDeclaration,
            IEnumerable<string> variablesValues)
        {
            this.SqlParameters = sqlParameters;
            this.VariablesDeclaration = variablesDeclaration;
            this.VariablesValues = variablesValues;
        }

        public IEnumerable<SqlParameter> SqlParameters { get; }

        public IEnumerable<string> VariablesDeclaration { get; }

        public IEnumerable<string> VariablesValues { get; }
    }
}
