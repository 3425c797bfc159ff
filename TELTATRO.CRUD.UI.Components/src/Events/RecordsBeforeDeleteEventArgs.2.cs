/*
 * Carries the Guid IDs of records about to be deleted, unlike the string IDs of the save events.
 * It also carries a Cancelled flag that starts false, so a handler can report a cancellation.
 */
namespace TELTATRO.CRUD.UI.Components.Events;

public class RecordsBeforeDeleteEventArgs : EventArgs
{
    /// <summary>
    /// Gets the IDs.
    /// </summary>
    public Guid[] IDs { get; }

    /// <summary>
    /// To Cancel a delete
    /// </summary>
    public bool Cancelled { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="RecordsBeforeDeleteEventArgs"/> class.
    /// </summary>
    /// <param name="ids">The IDs of the record.</param>
    public RecordsBeforeDeleteEventArgs(Guid[] ids)
    {
        IDs = ids;
        Cancelled = false;
    }
}
