/*
 * Immutable record of one value to send as a query parameter: the target column name, the value,
 * the column's type declaration text and an expression number, all set once by the constructor.
 */
namespace TELTATRO.CRUD.SQL
{
    public class ParameterSpecification
    {
        public string ColumnName { get; }

        public object Value { get; }

        public string DataTypeDeclaration { get; }

        public int ExpressionNumber { get; }

        public ParameterSpecification(
            string columnName,
            object value,
            string dataTypeDeclaration,
            int expressionNumber)
        {
            this.ColumnName = columnName;
            this.Value = value;
            this.DataTypeDeclaration = dataTypeDeclaration;
            this.ExpressionNumber = expressionNumber;
        }
    }
}
