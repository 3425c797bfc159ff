namespace TELTATRO.CRUD.UI.Components.Model
{
    /// <summary>
    /// Allows the developer to specify the operation (edit, view, etc) that the user is looking to perform on the column.
    /// </summary>
    /// <param name="columnName">The name of the column to verify the security specification against.</param>
    public class ColumnSecuritySpecification(string columnName)
    {
        /// <summary>
        /// The name of the column to which this specification applies.
        /// </summary>
        public string ColumnName { get; } = columnName;

        /// <summary>
        /// An array of roles that have rights to view the column, in which case a null or empty array indicates any role may view the column.
        /// </summary>
        public string[] RolesWithViewRights { get; set; } = null;
    }
}
