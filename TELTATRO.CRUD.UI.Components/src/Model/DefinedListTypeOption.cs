/*
 * Record pairing a display label with a defined list type and optional extra columns.
 */
namespace TELTATRO.CRUD.UI.Components.Model
{
    public record DefinedListTypeOption(
        string Label,
        string DefinedListType,
        string? AdditionalColumns = null);
}
