/*
 * Recognises SQL Server duplicate-key errors, numbers 2601 and 2627. It pulls the index or
 * constraint name out of the error message and passes it, with the configured templates, to the
 * base class, which builds or raises a readable message. Parse returns null for any other
 * exception, and ParseAndRaise rethrows it.
 */
using TELTATRO.CRUD.Core;
using TELTATRO.CRUD.InfrastructureCommon.ExceptionParser;
using Microsoft.Data.SqlClient;
using System.Text.RegularExpressions;

namespace TELTATRO.CRUD.SQL.ExceptionParser;

public class SqlServerDbExceptionParser : DbExceptionParser
{
    /// <summary>
    /// Captures the text after the last dot inside the quotes, e.g. unique index
    /// 'dbo.Orders.IX_Code' gives IX_Code and constraint 'UQ_Name' gives UQ_Name; matching is
    /// case-sensitive.
    /// </summary>
    private static readonly Regex IndexNameRegex = new("(?:unique index|constraint) '(?:[^']*\\.)?([^'.]+)'", RegexOptions.Compiled);

    public const int SqlServerViolationOfUniqueIndex = 2601;
    public const int SqlServerViolationOfUniqueConstraint = 2627;

    private readonly SqlServerErrorMessageTemplates _messageTemplates;

    public override DataProviderType Provider => DataProviderType.SqlServer;

    public SqlServerDbExceptionParser(SqlServerErrorMessageTemplates messageTemplates)
    {
        _messageTemplates = messageTemplates;
    }

    public override string? Parse(Exception ex)
    {   
        if (TryToGetSqlException(ex, out var sqlException))
        {
            var uniquenessError = ParseUniquenessError(ParseIndexName(sqlException.Message), _messageTemplates.UniqueErrorTemplate, _messageTemplates.CombinationUniqueErrorTemplate);
            if (uniquenessError != null)
            {
                return uniquenessError;
            }
        }

        return null;
    }

    public override void ParseAndRaise(Exception ex)
    {
        if (TryToGetSqlException(ex, out var sqlException))
        {
            /* Both SQL error codes (unique key and unique index violations)
               are raised the same way as a unique key violation. */

            RaiseUniqueKeyViolation(ex, sqlException.Message, ParseIndexName(sqlException.Message), _messageTemplates.UniqueErrorTemplate, _messageTemplates.CombinationUniqueErrorTemplate);
        }

        // If ex was not recognized and thrown earlier, rethrow the original exception.
        throw ex;
    }

    /// <summary>
    /// Returns null when the message names no unique index or constraint.
    /// </summary>
    protected virtual string? ParseIndexName(string? dbErrorMessage)
    {
        var match = IndexNameRegex.Match(dbErrorMessage);
        if (!match.Success)
        {
            return null;
        }

        return match.Groups[1].Value;
    }

    /// <summary>
    /// Succeeds only when TryToParse yields a SqlException whose number is one of the two
    /// duplicate-key codes.
    /// </summary>
    private static bool TryToGetSqlException(Exception ex, out SqlException sqlException)
    {
        return TryToParse(ex, out sqlException) &&
               (sqlException.Number == SqlServerViolationOfUniqueConstraint ||
                sqlException.Number == SqlServerViolationOfUniqueIndex);
    }
}
