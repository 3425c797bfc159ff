namespace TELTATRO.CRUD.UI.Components.Messaging;

/// <summary>
/// Represents a message relaying changes to data, suitable for use with SignalR for instance.
/// </summary>
public sealed class CRUDOperationNotification
{
    public required CRUDOperationType OperationType { get; set; }
    public required string ID { get; set; }
    public required string FriendlyID { get; set; }
    public required string ChangedBy { get; set; }
    public required DateTime DateChanged { get; set; }
    public required string DataStoreName { get; set; }
    public required string DataListName { get; set; }
}
