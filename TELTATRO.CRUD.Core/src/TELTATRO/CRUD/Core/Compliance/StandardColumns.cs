namespace TELTATRO.CRUD.Core.Compliance;

public static class StandardColumns
{
    // NOTE: If you modify these values, this could be a breaking change.
    //  You need to consider backwards compatibility with values that are 
    //  currently in the database before changing any of these strings.
    public const string IDColumnName = "_id";
    public const string FriendlyIDColumnName = "FriendlyID";
    public const string FriendlyNameColumnName = "FriendlyName";
    public const string DateCreatedColumnName = "DateCreated";
    public const string CreatedByColumnName = "CreatedBy";
    public const string DateUpdatedColumnName = "DateUpdated";
    public const string UpdatedByColumnName = "UpdatedBy";
    public const string RowNumberColumnName = "__rowNumber";
    public const string IsArchivedColumnName = "IsArchived";
}
