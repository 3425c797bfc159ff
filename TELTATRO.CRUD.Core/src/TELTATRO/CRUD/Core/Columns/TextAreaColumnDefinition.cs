/*
 * Marks a long text column. The factory picks it for string columns whose source length is greater
 * than 4096 or equal to -1. A null length becomes 0, and the column is never marked as generated.
 */
namespace TELTATRO.CRUD.Core.Columns
{
    public class TextAreaColumnDefinition : ColumnDefinition
    {
        internal TextAreaColumnDefinition(string name, 
                                          string simplifiedName,
                                          Type type,
                                          bool isRequired, 
                                          int columnNumber = -1, 
                                          int requiredAccessLevelForRead = 0,
                                          int requiredAccessLevelForModify = 0,
                                          long? maxLengthAtDataSource = 0) 
            : base(name, simplifiedName, type, isRequired, columnNumber, false,
                   requiredAccessLevelForRead, requiredAccessLevelForModify, 
                   maxLengthAtDataSource ?? 0)
        {
        }
    }
}
