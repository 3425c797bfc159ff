/*
 * Holds one table column's metadata as read from INFORMATION_SCHEMA, together with its column
 * definition, and derives a type declaration string from the type and size fields.
 */
using TELTATRO.CRUD.Core.Columns;

namespace TELTATRO.CRUD.MySql;

public class ColumnInformation
{
    public ColumnInformation(string name, string dataType, bool isNullable, long? charMaxLength, byte? numericPrecision, byte? numericScale, IColumnDefinition columnDefinition)
    {
        Name = name;
        DataType = dataType;
        IsNullable = isNullable;
        CharMaxLength = charMaxLength;
        NumericPrecision = numericPrecision;
        NumericScale = numericScale;
        ColumnDefinition = columnDefinition;
        DataTypeDeclaration = dataType;

        // A length takes priority, so varchar with length 255 gives varchar(255) and a negative
        // length gives varchar(max). Otherwise precision and scale are appended only for a nonzero
        // scale or a decimal type, so decimal 10,0 gives decimal(10,0) while int 10,0 stays int.
        if (charMaxLength != null)
        {
            DataTypeDeclaration += (charMaxLength < 0 ? "(max)" : $"({charMaxLength})");
        }
        else if (numericPrecision != null && numericScale != null && (numericScale > 0 || string.Equals(dataType, "decimal", StringComparison.OrdinalIgnoreCase)))
        {
            DataTypeDeclaration += $"({numericPrecision.Value},{numericScale.Value})";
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
