/*
 * Holds one column's SQL type metadata together with its column definition. At construction it
 * builds a type declaration by appending either a length or a precision and scale to the base type
 * name.
 */
namespace TELTATRO.CRUD.SQL
{
    using TELTATRO.CRUD.Core.Columns;

    public class ColumnInformation
    {
        public ColumnInformation(
            string name,
            string dataType,
            bool isNullable,
            long? charMaxLength,
            byte? numericPrecision,
            byte? numericScale,
            IColumnDefinition columnDefinition)
        {
            this.Name = name;
            this.DataType = dataType;
            this.IsNullable = isNullable;
            this.CharMaxLength = charMaxLength;
            this.NumericPrecision = numericPrecision;
            this.NumericScale = numericScale;
            this.ColumnDefinition = columnDefinition;

            this.DataTypeDeclaration = dataType;
            if (charMaxLength != null)
            {
                // Any negative length renders as "(max)". For example, nvarchar with -1 gives
                // "nvarchar(max)" and varchar with 50 gives "varchar(50)". A non-null length wins
                // over any precision.
                this.DataTypeDeclaration += charMaxLength < 0 ? "(max)" : $"({charMaxLength})";
            }
            else if (numericPrecision != null && numericScale != null && numericScale > 0)
            {
                // Precision and scale are appended only when the scale is above zero. For example,
                // decimal with 18 and 2 gives "decimal(18,2)", while a scale of 0 leaves just
                // "decimal".
                this.DataTypeDeclaration += $"({numericPrecision},{numericScale})";
            }
        }

        public string Name { get; }

        public string DataType { get; }

        public bool IsNullable { get; }

        public long? CharMaxLength { get; }

        public byte? NumericPrecision { get; }

        public byte? NumericScale { get; }

        public string DataTypeDeclaration { get; }

        public IColumnDefinition ColumnDefinition { get; }
    }
}
