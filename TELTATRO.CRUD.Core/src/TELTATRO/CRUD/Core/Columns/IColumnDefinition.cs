/*
 * Read-only contract for column metadata, including access levels, the simplified and display
 * names, source max length, and a naming-convention check.
 */
namespace TELTATRO.CRUD.Core.Columns
{
    public interface IColumnDefinition
    {
        string Name { get;  }
        Type Type { get; }
        
        int ColumnNumber { get; }
        bool IsGenerated { get; }
        bool IsRequired { get; }
        
        int RequiredAccessLevelForRead { get; }
        int RequiredAccessLevelForModify { get; }

        string SimplifiedName { get; }
        
        string DisplayName { get; }
        
        long MaxLengthAtDataSource { get; }
        
        bool IsValid();
    }
}
