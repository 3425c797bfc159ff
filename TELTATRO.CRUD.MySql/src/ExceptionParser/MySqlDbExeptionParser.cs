/*
 * Turns MySQL duplicate-key errors into readable messages. Only a MySqlException found by the base
 * TryToParse counts, and only with code DuplicateKeyEntry or DuplicateUnique. The index name is
 * taken from the server message by regex and passed with the two templates to the base class's
 * uniqueness helpers. Parse returns null for every other error. ParseAndRaise lets the base helper
 * raise and otherwise rethrows the original exception.
 */
using System;
using System.Text.RegularExpressions;
using MySqlConnector;
using TELTATRO.CRUD.Core;
using TELTATRO.CRUD.Core.ExceptionParser;
using TELTATRO.CRUD.InfrastructureCommon.ExceptionParser;

namespace TELTATRO.CRUD.MySql.ExceptionParser
{
    public class MySqlDbExeptionParser : DbExceptionParser
    {
        public const MySqlErrorCode MySqlViolationOfUniqueIndex = MySqlErrorCode.DuplicateKeyEntry;
        public const MySqlErrorCode MySqlViolationOfUniqueConstraint = MySqlErrorCode.DuplicateUnique;

        private readonly MySqlErrorMessageTemplates _messagesTemplate;

        public override DataProviderType Provider => DataProviderType.MySql;

        public MySqlDbExeptionParser(MySqlErrorMessageTemplates errorMessagesTemplate)
        {
            _messagesTemplate = errorMessagesTemplate;
        }

        public override string Parse(Exception ex)
        {
            if (TryToGetMySqlException(ex, out var mySqlEx))
            {
                var message = ParseUniquenessError(ParseIndexName(mySqlEx.Message), _messagesTemplate.UniqueErrorTemplate, _messagesTemplate.CombinationUniqueErrorTemplate);
                // A duplicate-key error whose message produces no text from the templates falls
                // through to null.
                if (message != null) return message;
            }

            return null;
        }

        public override void ParseAndRaise(Exception ex)
        {
            if (TryToGetMySqlException(ex, out var mySqlEx))
                RaiseUniqueKeyViolation(ex, mySqlEx.Message, ParseIndexName(mySqlEx.Message), _messagesTemplate.UniqueErrorTemplate, _messagesTemplate.CombinationUniqueErrorTemplate);

            // Reached for non-duplicate errors and whenever RaiseUniqueKeyViolation returns
            // without throwing.
            throw ex;
        }

        protected virtual string ParseIndexName(string dbErrorMessage)
        {
            Match match = IndexNameRegex.Match(dbErrorMessage);
            if (!match.Success) return null;
            return match.Groups[1].Value;
        }

        private static bool TryToGetMySqlException(Exception ex, out MySqlException mySqlEx) => TryToParse(ex, out mySqlEx) && (mySqlEx.ErrorCode == MySqlViolationOfUniqueIndex || mySqlEx.ErrorCode == MySqlViolationOfUniqueConstraint);
        /// <summary>
        /// RightToLeft makes the last "for key" in the message win, and any prefix up to the last
        /// dot is dropped. Example: "for key 'users.IX_Email'" yields "IX_Email".
        /// </summary>
        private static readonly Regex IndexNameRegex = new Regex(@"for key '(?:[^']*\.)?([^'.]+)'", RegexOptions.Compiled | RegexOptions.RightToLeft);
    }
}
