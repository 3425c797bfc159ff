namespace TELTATRO.CRUD.UI.Components.Model;

/// <summary>How the rows of a DataGridInMemory can be picked: not at all, one at a time, or several.</summary>
public enum RowSelectionMode
{
    None,
    Single,
    Multiple,
}
