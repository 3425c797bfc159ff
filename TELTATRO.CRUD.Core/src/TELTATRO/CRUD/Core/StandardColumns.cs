/*
 * Holds the naming rules and fixed names shared by column handling. GetStandardColumnNameFrom
 * produces the canonical form of a column name, which ColumnDefinition.IsValid compares against.
 * The constant classes name the change-log lists and columns and the standard columns.
 * IColumnDefinition is the read-only view of a column.
 */
using Humanizer;

namespace TELTATRO.CRUD.Core
{
    public static class ColumnStandardizer
    {
        public static string GetStandardColumnNameFrom(string sourceColumnName)
        {
            string suffix = "";

            // '#' is spelled out before Dehumanize joins the words in Pascal case, e.g. 'Order #'
            // gives 'OrderNumber'.
            string result = sourceColumnName.Replace("#", "Number").Dehumanize()+suffix;

            return result;
        }
    }

    public static class ChangeLogConstants
    {
        public const string RecordIDColumnName = "RecordID";

        public const string RecordDataColumnName = "RecordData";
        
        public const string SnapshotIDColumnName = "DataListSnapshotID";

        public const string SnapshotDataListName = "_ChangeLogRecordSnapshot";

        public const string ChangeLogDataListName = "_ChangeLog";        
    }

    public static class StandardColumns
    {
        /// <summary>
        /// The same '_id' key that ForeignKeyColumnDefinition looks up and writes; its leading
        /// underscore also makes ColumnDefinition.IsValid accept it as a special column.
        /// </summary>
        public const string IDColumnName = "_id";

        public const string FriendlyIDColumnName = "FriendlyID";

        public const string FriendlyNameColumnName = "FriendlyName";

        public const string DateCreatedColumnName = "DateCreated";

        public const string CreatedByColumnName = "CreatedBy";

        public const string DateUpdatedColumnName = "DateUpdated";

        public const string UpdatedByColumnName = "UpdatedBy";

        /// <summary>
        /// Starts with an underscore, so IsValid accepts it as a special column.
        /// </summary>
        public const string RowNumberColumnName = "__rowNumber";
    }

    public interface IColumnDefinition
    {
        string Name { get; }

        System.Type Type { get; }

        int ColumnNumber { get; }

        bool IsGenerated { get; }

        bool IsRequired { get; }

        int RequiredAccessLevelForRead { get; }

        int RequiredAccessLevelForModify { get; }

        string SimplifiedName { get; }

        string DisplayName { get; }

        bool IsValid();
    }
}
