/*
 * Describes one operation on a record: its type, its IDs, who changed it and when, and which data
 * store and list it belongs to. Every property must be set at creation.
 */
namespace TELTATRO.CRUD.UI.Components.Messaging
{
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
}
