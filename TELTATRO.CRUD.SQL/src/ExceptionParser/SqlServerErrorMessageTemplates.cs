/*
 * Holds the two message templates used for duplicate-key errors; either may be null.
 */
namespace TELTATRO.CRUD.SQL.ExceptionParser;

public class SqlServerErrorMessageTemplates
{
    public string? UniqueErrorTemplate { get; set; }

    public string? CombinationUniqueErrorTemplate { get; set; }
}
