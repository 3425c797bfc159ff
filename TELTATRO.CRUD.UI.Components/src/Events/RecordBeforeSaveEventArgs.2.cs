/*
 * Passes a record about to be saved to handlers: its ID, whether it is new, and its field values.
 * Data is the caller's dictionary itself, so a handler's edits are visible to the caller.
 */
using System.Diagnostics.CodeAnalysis;

namespace TELTATRO.CRUD.UI.Components.Events;

/// <summary>
/// Event args for the <see cref="DetailsEditView.BeforeSaveRecord"/> event.
/// </summary>
public class RecordBeforeSaveEventArgs : EventArgs
{
    /// <summary>
    /// Gets the ID.
    /// </summary>
    public string ID { get; }

    public bool IsNew { get; }

    public IDictionary<string, object> Data { get; }

    /// <summary>
    /// To Cancel a save
    /// </summary>
    public bool Cancelled { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="RecordBeforeSaveEventArgs"/> class.
    /// </summary>
    /// <param name="id">The ID of the record.</param>
    public RecordBeforeSaveEventArgs(string id, bool isNew, [NotNull] IDictionary<string, object> data)
    {
        ID = id;
        IsNew = isNew;
        // Cancelled always starts false, so only a handler's assignment turns it on.
        Cancelled = false;
        Data = data;
    }
}
