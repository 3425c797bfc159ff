/*
 * Here -1 means unbounded length, and text areas start strictly above 4096.
 */
namespace TELTATRO.CRUD.Core.Compliance;

public static class ColumnDefinitionConstants
{
    public const long SQLInfiniteLength = -1;
    public const long TextAreaColumnMinimumLength = 4096;
}
