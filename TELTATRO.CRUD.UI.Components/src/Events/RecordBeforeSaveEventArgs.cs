/*
 * Event data raised before a record is saved, carrying its ID, new-record flag and values, plus
 * Cancelled, which starts false and a handler may set.
 */
using System.Collections.Generic;
using System;

namespace TELTATRO.CRUD.UI.Components.Events;

public class RecordBeforeSaveEventArgs : EventArgs
{
    public RecordBeforeSaveEventArgs(string? id, bool isNew, IDictionary<string, object?> data)
    {
        ID = id;
        IsNew = isNew;
        Cancelled = false;
        Data = data;
    }

    public string? ID { get; }
    public IDictionary<string, object?> Data { get; }
    public bool IsNew { get; }
    public bool Cancelled { get; set; }
}
