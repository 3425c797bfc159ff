/*
 * Event data for starting an add; a handler sets Cancelled to stop it.
 */
using System;

namespace TELTATRO.CRUD.UI.Components.Events;

public class BeginAddArgs : EventArgs
{
    public bool Cancelled { get; set; }
}
