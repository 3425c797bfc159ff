/*
 * A nullable integer value with display text for a grid drop-down.
 */
namespace TELTATRO.CRUD.UI.Components.Model;

public class GridDropDownItem
{
    public int? Value { get; set; }
    public string? Text { get; set; }
}
