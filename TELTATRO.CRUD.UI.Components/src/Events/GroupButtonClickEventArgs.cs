/*
 * Identifies the clicked button by its key and group name.
 */
namespace TELTATRO.CRUD.UI.Components.Events;

public class GroupButtonClickEventArgs
{
    public string? ButtonKey { get; set; }
    public string? GroupName { get; set; }
}
