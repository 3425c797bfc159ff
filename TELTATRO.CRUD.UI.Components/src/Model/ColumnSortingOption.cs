/*
 * Defines two string constants whose values equal their own names.
 */
namespace TELTATRO.CRUD.UI.Components.Model;

public class ColumnSortingOption
{
    public const string ColumnName = "ColumnName";
    public const string DisplayName = "DisplayName";
}
