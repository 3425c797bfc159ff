/*
 * Holds one filter parameter: a column name, a value, a declared data type and an expression
 * number. GetMySqlParameters combines these into value-parameter names such as "@Price_Value3".
 */
namespace TELTATRO.CRUD.MySql
{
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
}
