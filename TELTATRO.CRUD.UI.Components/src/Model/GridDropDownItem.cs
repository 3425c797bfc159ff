/*
 * Nullable integer value with its display text for one dropdown entry.
 */
namespace TELTATRO.CRUD.UI.Components.Model
{
    public class GridDropDownItem
    {
        public int? Value { get; set; }
        public string? Text { get; set; }
    }
}
