/*
 * Describes a drag reorder of grid rows and lets a handler veto it. The moved row, both indexes,
 * the order column and the new order are fixed at construction. Only RefusalMessage can change,
 * through Refuse, and IsRefused is derived from it, so the code that raised the event reads the
 * veto from these two members.
 */
using System;
using System.Collections.Generic;

namespace TELTATRO.CRUD.UI.Components.Events;

/// <summary>
/// Raised after the user reorders rows in the grid by dragging. A consuming page may veto the reorder by
/// calling <see cref="Refuse"/> from its handler.
/// </summary>
public class RowsReorderedEventArgs : EventArgs
{
    public RowsReorderedEventArgs(Guid movedRowID, int fromIndex, int dropIndex, string rowOrderNumberColumnName, IReadOnlyList<Guid> orderedRowIDs)
    {
        MovedRowID = movedRowID;
        FromIndex = fromIndex;
        DropIndex = dropIndex;
        RowOrderNumberColumnName = rowOrderNumberColumnName;
        OrderedRowIDs = orderedRowIDs;
    }

    /// <summary>
    /// Primary key of the row the user moved.
    /// </summary>
    public Guid MovedRowID { get; }

    /// <summary>
    /// The row's zero-based index before the move.
    /// </summary>
    public int FromIndex { get; }

    /// <summary>
    /// The zero-based index the row was dropped at.
    /// </summary>
    public int DropIndex { get; }

    /// <summary>
    /// The data column whose value stores the order.
    /// </summary>
    public string RowOrderNumberColumnName { get; }

    /// <summary>
    /// The rows' primary keys in the new order.
    /// </summary>
    public IReadOnlyList<Guid> OrderedRowIDs { get; }

    /// <summary>
    /// Set by <see cref="Refuse"/>.
    /// </summary>
    public string? RefusalMessage { get; private set; }

    /// <summary>
    /// True once Refuse has been called, because Refuse never stores null.
    /// </summary>
    public bool IsRefused => RefusalMessage != null;

    /// <summary>
    /// Disallows the reorder. The message is displayed to the user as-is; fetch a localized string before calling.
    /// </summary>
    public void Refuse(string message)
    {
        // A null or blank message is replaced by default text, so a refusal is never lost:
        // Refuse("  ") still makes IsRefused true. A later call overwrites the earlier message.
        RefusalMessage = string.IsNullOrWhiteSpace(message) ? "The new order was not accepted." : message;
    }
}
