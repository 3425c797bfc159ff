/*
 * Event data shown before server-side field errors of a submitted form are displayed, carrying the
 * record's ID, new-record flag, submitted values and per-field error lists.
 */
using System.Collections.Generic;
using System;

namespace TELTATRO.CRUD.UI.Components.Events;

public class BeforeDisplaySubmittedFormValidationErrorsEventArgs(string id, bool isNew, IDictionary<string, object?> data, List<(string field, IEnumerable<string> errors)> fieldErrors) : EventArgs
{
    public string ID { get; } = id;
    public IDictionary<string, object?> Data { get; } = data;
    public bool IsNew { get; } = isNew;
    public List<(string field, IEnumerable<string> errors)> FieldErrors { get; } = fieldErrors;
}
