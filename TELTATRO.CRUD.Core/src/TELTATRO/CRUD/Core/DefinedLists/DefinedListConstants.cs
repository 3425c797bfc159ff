/*
 * Holds the data list name and the type and value column names used for defined lists.
 */
namespace TELTATRO.CRUD.Core.DefinedLists;

public static class DefinedListConstants
{
    public const string DataListName = "DefinedList";
    public const string TypeColumnName = "DefinedListType";
    public const string ValueColumnName = "DefinedListValue";
}
