/*
 * Reports the current row selection as the selected row objects and their Guid keys; both lists
 * are stored exactly as passed.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;

namespace TELTATRO.CRUD.UI.Components.Events;

public class RowSelectionChangedEventArgs : EventArgs
{
    public IReadOnlyList<ExpandoObject> SelectedRows { get; }
    public IReadOnlyList<Guid> SelectedRowIDs { get; }

    public RowSelectionChangedEventArgs(IReadOnlyList<ExpandoObject> selectedRows, IReadOnlyList<Guid> selectedRowIDs)
    {
        SelectedRows = selectedRows;
        SelectedRowIDs = selectedRowIDs;
    }
}
