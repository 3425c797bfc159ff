namespace TELTATRO.CRUD.UI.Components;

/// <summary>
/// The built-in editing buttons a grid shows: Add and DeleteAll on the toolbar, Edit and Delete in
/// each row's actions column. The two SubActionButtons values add the accessible labels of the
/// row's Edit and Delete buttons.
/// </summary>
public enum GridEditModeButton
{
    Add,
    Edit,
    Delete,
    DeleteAll,
    EditSaveCancelSubActionButtons,
    DeleteSaveCancelSubActionButtons,
}
