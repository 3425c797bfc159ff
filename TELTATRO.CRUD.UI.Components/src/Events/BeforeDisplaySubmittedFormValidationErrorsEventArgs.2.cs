/*
 * Carries a record's ID, its new-record flag, the submitted values and the per-field error lists
 * to handlers that run before validation errors are shown.
 */
using System.Diagnostics.CodeAnalysis;

namespace TELTATRO.CRUD.UI.Components.Events;

/// <summary>
/// Event args for the <see cref="DetailsEditView.BeforeDisplaySubmittedFormValidationErrors"/> event.
/// </summary>
public class BeforeDisplaySubmittedFormValidationErrorsEventArgs : EventArgs
{
    /// <summary>
    /// Gets the ID.
    /// </summary>
    public string ID { get; }
    public IDictionary<string, object> Data { get; }
    public bool IsNew { get; }
    /// <summary>
    /// Each entry pairs a field key with its messages. The list is the caller's own instance, so a
    /// handler that adds or removes entries changes what the caller holds afterward.
    /// </summary>
    public List<(string key, IEnumerable<string> errors)> FieldErrors { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="BeforeDisplaySubmittedFormValidationErrorsEventArgs"/> class.
    /// </summary>
    /// <param name="id">The ID of the record.</param>
    public BeforeDisplaySubmittedFormValidationErrorsEventArgs(
        string id, bool isNew,
        [NotNull] IDictionary<string, object> data,
        List<(string key, IEnumerable<string> errors)> fieldErrors)
    {
        ID = id;
        IsNew = isNew;
        Data = data;
        FieldErrors = fieldErrors;
    }
}
