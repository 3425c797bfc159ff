// Stand-in for TELTATRO.Data.Core.DataSource.ColumnInformation of the maker's TELTATRO.Data.Core,
// written from its callers (008 IDataListQuery's stored-procedure calls); the same shape as the
// ColumnInformation that 001 and 004 hold for their own tables.
using TELTATRO.CRUD.Core.Columns;

namespace TELTATRO.Data.Core.DataSource;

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
    }

    public string Name { get; }
    public string DataType { get; }
    public bool IsNullable { get; }
    public long? CharMaxLength { get; }
    public byte? NumericPrecision { get; }
    public byte? NumericScale { get; }
    public IColumnDefinition ColumnDefinition { get; }
}
