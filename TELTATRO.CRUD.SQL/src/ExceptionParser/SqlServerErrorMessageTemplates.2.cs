/*
 * Optional templates handed to ParseUniquenessError for single and combined uniqueness errors.
 */
namespace TELTATRO.CRUD.SQL.ExceptionParser;

public class SqlServerErrorMessageTemplates
{
    public string? UniqueErrorTemplate { get; set; }
    public string? CombinationUniqueErrorTemplate { get; set; }
}
