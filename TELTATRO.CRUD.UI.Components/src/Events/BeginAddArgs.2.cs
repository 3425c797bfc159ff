/*
 * Lets a handler report that starting a new-record add is cancelled, through Cancelled, which
 * starts false.
 */
namespace TELTATRO.CRUD.UI.Components.Events;
public class BeginAddArgs : EventArgs
{
    public bool Cancelled { get; set; }
}
