/*
 * Holds the optional message templates used when reporting SQL Server unique-key violations.
 */
namespace TELTATRO.CRUD.SQL
{
    public class SqlServerErrorMessageTemplates
    {
        public string? UniqueErrorTemplate { get; set; }

        public string? CombinationUniqueErrorTemplate { get; set; }
    }
}
