/*
 * Describes a grid group button: its key, label, icon CSS class and an asynchronous callback that
 * takes the click's event arguments.
 */
using TELTATRO.CRUD.UI.Components.Events;

namespace TELTATRO.CRUD.UI.Components.ComponentParameters;

public class DataGridGroupButtonConfiguration
{
    public string ButtonKey { get; set; }
    public string ButtonText { get; set; }
    public string ButtonIconCss { get; set; }
    public Func<GroupButtonClickEventArgs, Task> ButtonClicked { get; set; }
}
