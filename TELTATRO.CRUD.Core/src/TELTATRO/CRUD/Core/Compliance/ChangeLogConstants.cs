/*
 * Shared names for change-log data lists and their columns; both list names begin with an
 * underscore.
 */
namespace TELTATRO.CRUD.Core.Compliance;

public static class ChangeLogConstants
{
    public const string RecordIDColumnName = "RecordID";
    public const string RecordDataColumnName = "RecordData";
    public const string SnapshotIDColumnName = "DataListSnapshotID";
    public const string SnapshotDataListName = "_ChangeLogRecordSnapshot";
    public const string ChangeLogDataListName = "_ChangeLog";
}
