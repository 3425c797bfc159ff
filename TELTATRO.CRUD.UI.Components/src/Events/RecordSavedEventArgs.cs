/*
 * Event data raised after a record is saved, carrying its ID, new-record flag and the saved
 * values; all are read-only.
 */
using System.Collections.Generic;
using System;

namespace TELTATRO.CRUD.UI.Components.Events;

public class RecordSavedEventArgs : EventArgs
{
    public RecordSavedEventArgs(string id, bool isNew, IDictionary<string, object?> data)
    {
        ID = id;
        IsNew = isNew;
        Data = data;
    }

    public string ID { get; }
    public IDictionary<string, object?> Data { get; }
    public bool IsNew { get; }
}
