/*
 * Holds the message templates for single-column and combined unique-key violations.
 */
namespace TELTATRO.CRUD.MySql.ExceptionParser
{
    public class MySqlErrorMessageTemplates
    {
        public string UniqueErrorTemplate { get; set; }
        public string CombinationUniqueErrorTemplate { get; set; }

    }
}
