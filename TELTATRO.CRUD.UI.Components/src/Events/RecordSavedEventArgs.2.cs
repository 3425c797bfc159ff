/*
 * Reports a completed save with the record's ID, whether it was new, and its field values. All
 * three are set once in the constructor and have no setters, so handlers can read them but not
 * replace them.
 */
using System.Diagnostics.CodeAnalysis;

namespace TELTATRO.CRUD.UI.Components.Events;

/// <summary>
/// Event args raised after a record has been saved.
/// </summary>
public class RecordSavedEventArgs : EventArgs
{
    /// <summary>
    /// Gets the ID.
    /// </summary>
    public string ID { get; }
    public IDictionary<string, object> Data { get; }
    public bool IsNew { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="RecordSavedEventArgs"/> class.
    /// </summary>
    /// <param name="id">The ID of the record.</param>
    public RecordSavedEventArgs(
        string id, bool isNew,
        [NotNull] IDictionary<string, object> data)
    {
        ID = id;
        IsNew = isNew;
        Data = data;
    }
}
