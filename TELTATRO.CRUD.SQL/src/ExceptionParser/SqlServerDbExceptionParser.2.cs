/*
 * Turns SQL Server uniqueness violations (error numbers 2601 and 2627) into messages built from
 * configured templates. Parse and ParseAndRaise both filter through TryToGetSqlException, then
 * pass the exception message and both templates to ParseUniquenessError. Parse returns that result
 * or null.
 */
using TELTATRO.CRUD.Core;
using TELTATRO.CRUD.InfrastructureCommon.ExceptionParser;
using Microsoft.Data.SqlClient;
using TELTATRO.CRUD.Core.ExceptionParser;

namespace TELTATRO.CRUD.SQL.ExceptionParser;

public class SqlServerDbExceptionParser : DbExceptionParser
{
    public const int SqlServerViolationOfUniqueIndex = 2601;
    public const int SqlServerViolationOfUniqueConstraint = 2627;
    
    private readonly SqlServerErrorMessageTemplates _messageTemplates;

    public override DataProviderType Provider => DataProviderType.MsSQLServer;

    public SqlServerDbExceptionParser(SqlServerErrorMessageTemplates messageTemplates)
    {
        _messageTemplates = messageTemplates;
    }

    public override string? Parse(Exception ex)
    {
        if (TryToGetSqlException(ex, out var sqlException))
        {
            var parsed = ParseUniquenessError(
                sqlException.Message,
                _messageTemplates.UniqueErrorTemplate, 
                _messageTemplates.CombinationUniqueErrorTemplate);

            if (parsed is not null)
            {
                return parsed;
            }
        }

        return null;
    }

    /// <summary>
    /// Never returns normally: it throws a new Exception carrying the parsed text, or throws the
    /// original exception object when no text is produced.
    /// </summary>
    public override void ParseAndRaise(Exception ex)
    {
        if (TryToGetSqlException(ex, out var sqlException))
        {
            var parsed = ParseUniquenessError(
                sqlException.Message, 
                _messageTemplates.UniqueErrorTemplate, 
                _messageTemplates.CombinationUniqueErrorTemplate);
            
            if (parsed is not null)
            {
                throw new Exception(parsed);
            }
        }
        
        throw ex;
    }
    
    /// <summary>
    /// True only when TryToParse yields a SqlException whose Number is one of the two uniqueness
    /// codes; the &amp;&amp; short-circuit keeps Number from being read after a failed parse.
    /// </summary>
    private static bool TryToGetSqlException(Exception ex, out SqlException sqlException)
    {
        return TryToParse(ex, out sqlException) 
               && (sqlException.Number == SqlServerViolationOfUniqueConstraint 
               || sqlException.Number == SqlServerViolationOfUniqueIndex);
    }
}
