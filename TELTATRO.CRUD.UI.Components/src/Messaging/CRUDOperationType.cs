namespace TELTATRO.CRUD.UI.Components.Messaging;

/// <summary>What a CRUDOperationNotification reports was done to the record.</summary>
public enum CRUDOperationType
{
    Create,
    Update,
    Delete,
}
