/*
 * Holds one compared value of a where clause with its column, the SQL Server type text for its
 * variable and the expression number that suffixes the variable's name.
 */
namespace TELTATRO.CRUD.SQL
{
    public class ParameterSpecification
    {
        public string ColumnName { get; }
        /// <summary>The column name as a parameter name: every character but letters, digits and '_' becomes '_' ("Salary&lt;3,5&gt;" gives "Salary_3_5_").</summary>
        public string ParameterName => ToParameterName(ColumnName);
        public object Value { get; }
        /// <summary>
        /// Type text used when declaring the value's variable, such as "int" or "decimal(38,6)".
        /// </summary>
        public string DataTypeDeclaration { get; }
        public int ExpressionNumber { get; }

        public ParameterSpecification(string columnName, object value, string dataTypeDeclaration, int expressionNumber)
        {
            ColumnName = columnName;
            Value = value;
            DataTypeDeclaration = dataTypeDeclaration;
            ExpressionNumber = expressionNumber;
        }

        public static string ToParameterName(string columnName) => System.Text.RegularExpressions.Regex.Replace(columnName, "[^A-Za-z0-9_]", "_");
    }
}
