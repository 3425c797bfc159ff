/*
 * Event data raised before records are deleted; it carries their Guid keys, and Cancelled starts
 * false until a handler sets it.
 */
using System;

namespace TELTATRO.CRUD.UI.Components.Events;

public class RecordsBeforeDeleteEventArgs : EventArgs
{
    /// <summary>
    /// The Guid primary keys of the records that would be deleted.
    /// </summary>
    public Guid[] IDs { get; }

    /// <summary>
    /// Set to true from the handler to abort the deletion.
    /// </summary>
    public bool Cancelled { get; set; }

    public RecordsBeforeDeleteEventArgs(Guid[] ids)
    {
        IDs = ids;
        Cancelled = false;
    }
}
