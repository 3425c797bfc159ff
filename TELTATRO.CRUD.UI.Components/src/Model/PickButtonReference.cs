namespace TELTATRO.CRUD.UI.Components.Model;

/// <summary>
/// Holds the element of one row's pick button; the grid keeps one per row key, so the element
/// captured at render is the one focused later.
/// </summary>
public class PickButtonReference
{
    public ElementReference Element { get; set; }
}
