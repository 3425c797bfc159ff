/*
 * Turns a database uniqueness failure into a readable message by pulling field names out of the
 * constraint or index name and humanizing them. Subclasses for each engine supply Provider, Parse
 * and ParseAndRaise, and can use TryToParse to find the engine's exception before calling
 * RaiseUniqueKeyViolation or ParseUniquenessError with the index name and two format templates.
 * All field extraction goes through ParseUniqueFieldNames, so overriding UniqueConstraintRegex
 * changes both the message and the field list.
 */
using TELTATRO.CRUD.Core;
using TELTATRO.CRUD.Core.ExceptionParser;
using Humanizer;
using System.Text.RegularExpressions;
namespace TELTATRO.CRUD.InfrastructureCommon.ExceptionParser
{
    public abstract class DbExceptionParser : IDbExceptionParser
    {
        public abstract DataProviderType Provider { get; }
        public abstract string? Parse(Exception e);
        public abstract void ParseAndRaise(Exception ex);
        /// <summary>
        /// You can overide this regex according to your structure.
        /// But fieldname must be splitted by underscore char seperator '_'
        /// </summary>
        protected virtual Regex UniqueConstraintRegex
        {
            // Names need at least three underscore-separated alphanumeric segments, and up to
            // three more optional ones follow, giving six capture groups; ParseUniqueFieldNames
            // drops the first two segments and treats the rest as field names.
            get => new Regex($"([a-zA-Z0-9]*)_([a-zA-Z0-9]*)_([a-zA-Z0-9]*)_?([a-zA-Z0-9]*)?_?([a-zA-Z0-9]*)?_?([a-zA-Z0-9]*)?",
            RegexOptions.Compiled
            );
        }
        protected virtual string? ParseUniquenessError(string indexName, string uniqueErrorTemplate, string combinationUniqueErrorTemplate)
        {
            string[] fieldNames = ParseUniqueFieldNames(indexName);
            if (fieldNames.Length == 0)
            {
                return null;
            }
            // One field picks uniqueErrorTemplate and more pick the combination template; {0}
            // receives the humanized names joined by commas, so FirstName and LastName become
            // "First name, Last name".
            return string.Format(fieldNames.Length == 1 ? uniqueErrorTemplate : combinationUniqueErrorTemplate, string.Join(", ", fieldNames.Select(fieldName => fieldName.Humanize())));
        }
        protected virtual string[] ParseUniqueFieldNames(string indexName)
        {
            if (string.IsNullOrEmpty(indexName))
            {
                return Array.Empty<string>();
            }
            // Empty groups are removed before Skip(3) drops the whole match and the first two
            // segments, so "UX_Users_Email" yields [Email]; an unmatched name leaves only empty
            // groups and yields an empty array.
            return UniqueConstraintRegex
                .Match(indexName)
                .Groups
                .Cast<Group>()
                .Select(g => g.Value)
                .Where(v => !string.IsNullOrWhiteSpace(v))
                .Skip(3)
                .ToArray();
        }
        /// <summary>
        /// Always throws: with no parsable fields the provider message is kept and the original
        /// exception attached, otherwise the humanized message is used and no inner exception is
        /// passed.
        /// </summary>
        protected void RaiseUniqueKeyViolation(Exception original, string providerMessage, string indexName, string uniqueErrorTemplate, string combinationUniqueErrorTemplate)
        {
            var fields = ParseUniqueFieldNames(indexName);
            if (fields.Length == 0)
            {
                throw new UniqueKeyViolationException(providerMessage, indexName, fields, original);
            }
            throw new UniqueKeyViolationException(ParseUniquenessError(indexName, uniqueErrorTemplate, combinationUniqueErrorTemplate), indexName, fields, default);
        }
        /// <summary>
        /// Checks only ex and its direct InnerException, not deeper levels; on false the out value
        /// is default.
        /// </summary>
        protected static bool TryToParse<TException>(Exception ex, out TException expectedException) where TException : Exception
        {
            bool res = false;
            expectedException = default!;
            if (ex == null)
            {
                res = false;
            }
            else if (ex is TException exc)
            {
                expectedException = exc;
                res = true;
            }
            else if (ex.InnerException is TException innerException)
            {
                expectedException = innerException;
                res = true;
            }
            return res;
        }
    }
}
