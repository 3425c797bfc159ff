/*
 * Names the clicked button and its group. Both values may be null, and the type does not derive
 * from EventArgs.
 */
namespace TELTATRO.CRUD.UI.Components.Events;

public class GroupButtonClickEventArgs
{
    public string? ButtonKey { get; set; }
    public string? GroupName { get; set; }
}
