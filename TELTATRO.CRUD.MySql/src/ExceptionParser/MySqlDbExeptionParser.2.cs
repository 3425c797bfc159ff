/*
 * Turns MySQL duplicate-key and duplicate-unique errors into messages built from configured
 * templates. Parse and ParseAndRaise both filter the exception through TryToGetMySqlException,
 * then hand the server message and both templates to the inherited ParseUniquenessError. Parse
 * returns that message or null. ParseAndRaise throws the message as a new exception, or rethrows
 * the original when nothing matched.
 */
using System;
using MySqlConnector;
using TELTATRO.CRUD.InfrastructureCommon.ExceptionParser;
using TELTATRO.CRUD.Core;

namespace TELTATRO.CRUD.MySql.ExceptionParser;

public class MySqlDbExeptionParser : DbExceptionParser
{
    public const MySqlErrorCode MySqlViolationOfUniqueIndex = MySqlErrorCode.DuplicateKeyEntry;

    public const MySqlErrorCode
        MySqlViolationOfUniqueConstraint = MySqlErrorCode.DuplicateUnique;

    private readonly MySqlErrorMessageTemplates _messagesTemplate;
    public override DataProviderType Provider => DataProviderType.MySql;


    public MySqlDbExeptionParser(MySqlErrorMessageTemplates errorMessagesTemplate)
    {
        _messagesTemplate = errorMessagesTemplate;
    }

    public override string Parse(Exception ex)
    {
        if (TryToGetMySqlException(ex, out MySqlException? mySqlEx))
        {
            string error = ParseUniquenessError(mySqlEx.Message, _messagesTemplate.UniqueErrorTemplate,
                _messagesTemplate.CombinationUniqueErrorTemplate);
            if (error != null)
            {
                return error;
            }
        }

        // Null covers exceptions that are not MySQL errors, other error codes, and messages the
        // base parser produced no text for.
        return null;
    }

    public override void ParseAndRaise(Exception ex)
    {
        if (TryToGetMySqlException(ex, out MySqlException? mySqlEx))
        {
            string error = ParseUniquenessError(mySqlEx.Message, _messagesTemplate.UniqueErrorTemplate,
                _messagesTemplate.CombinationUniqueErrorTemplate);
            if (error != null)
            {
                throw new Exception(error);
            }
        }

        throw ex;
    }

    /// <summary>
    /// Succeeds only when the inherited TryToParse yields a MySqlException whose code is one of the
    /// two uniqueness codes, so all other MySQL errors fall through unparsed.
    /// </summary>
    static bool TryToGetMySqlException(Exception ex, out MySqlException mySqlEx) =>
        TryToParse(ex, out mySqlEx) &&
        (mySqlEx.ErrorCode == MySqlViolationOfUniqueIndex || mySqlEx.ErrorCode == MySqlViolationOfUniqueConstraint);
}
