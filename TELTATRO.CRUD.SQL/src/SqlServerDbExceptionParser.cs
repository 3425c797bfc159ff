/*
 * Turns SQL Server unique-key violations into user-facing messages built from configurable
 * templates. Exceptions are first checked for error numbers 2601 or 2627, and the message text is
 * then handed to the base class's uniqueness parser. Parse returns the message or null.
 * ParseAndRaise throws it as a DomainException, or rethrows the original exception.
 */
using System;
using TELTATRO.CRUD.Core;
using TELTATRO.CRUD.Core.Extensions;
using Microsoft.Data.SqlClient;

namespace TELTATRO.CRUD.SQL
{
    public class SqlServerDbExceptionParser : DbExceptionParser
    {
        private readonly SqlServerErrorMessageTemplates _messageTemplates;

        public override DataProviderType Provider => DataProviderType.SQLServer;

        public const int SqlServerViolationOfUniqueIndex = 2601;
        public const int SqlServerViolationOfUniqueConstraint = 2627;

        public SqlServerDbExceptionParser(SqlServerErrorMessageTemplates messageTemplates)
        {
            _messageTemplates = messageTemplates;
        }

        public override string? Parse(Exception ex)
        {
            // Only exceptions that carry one of the two unique-violation numbers reach the message
            // parser. Any other exception yields null.
            if (TryToGetSqlException(ex, out var sqlException))
            {
                var result = ParseUniquenessError(sqlException!.Message, _messageTemplates.UniqueErrorTemplate,
                    _messageTemplates.CombinationUniqueErrorTemplate);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        public override void ParseAndRaise(Exception ex)
        {
            if (TryToGetSqlException(ex, out var sqlException))
            {
                var result = ParseUniquenessError(sqlException!.Message, _messageTemplates.UniqueErrorTemplate,
                    _messageTemplates.CombinationUniqueErrorTemplate);
                if (result != null)
                {
                    // The message becomes a DomainException, and the original exception is not
                    // attached as its inner exception.
                    throw new DomainException(result);
                }
            }

            // Exceptions that are not unique violations, or whose message the parser cannot turn
            // into a result, are rethrown as they were passed in.
            throw ex;
        }

        private static bool TryToGetSqlException(Exception ex, out SqlException sqlException)
        {
            if (TryToParse(ex, out sqlException))
            {
                if (sqlException.Number == SqlServerViolationOfUniqueConstraint ||
                    sqlException.Number == SqlServerViolationOfUniqueIndex)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
