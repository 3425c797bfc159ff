/*
 * Base for provider-specific parsers that turn database exceptions into messages. Subclasses
 * supply the provider and the parse methods. They can reuse two helpers: one builds a readable
 * uniqueness message from a constraint name found in the error text, and the other looks for an
 * exception of a given type.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Humanizer;
using TELTATRO.CRUD.Core;
using TELTATRO.CRUD.Core.ExceptionParser;

namespace TELTATRO.CRUD.InfrastructureCommon.ExceptionParser;

public abstract class DbExceptionParser : IDbExceptionParser
{
    public abstract DataProviderType Provider { get; }

    public abstract string Parse(Exception e);

    public abstract void ParseAndRaise(Exception ex);

    protected virtual Regex UniqueConstraintRegex => new Regex("([a-zA-Z0-9]*)_([a-zA-Z0-9]*)_([a-zA-Z0-9]*)_?([a-zA-Z0-9]*)?_?([a-zA-Z0-9]*)?_?([a-zA-Z0-9]*)?",
            RegexOptions.Compiled);

    protected virtual string? ParseUniquenessError(string dbErrorMessage, string uniqueErrorTemplate, string combinationUniqueErrorTemplate)
    {
        var table = UniqueConstraintRegex.Matches(dbErrorMessage);            
        if (table.Count == 0)
        {
            return null;
        }
            
        // Group 0 is the whole match. After empty groups are dropped, Skip(3) removes it along
        // with the first two name parts. For IX_Users_Email only Email remains, and
        // IX_Users_FirstName_LastName yields FirstName and LastName.
        var fields = table[0]
            .Groups
            .Cast<Group>()
            .Select(g => g.Value)
            .Where(v => !string.IsNullOrWhiteSpace(v))
            .Skip(3)
            .ToArray();
        
        // If no field is left, the combination template receives an empty list.
        if (fields.Length == 1)
        {
            return string.Format(uniqueErrorTemplate, fields[0].Humanize());
        }

        var sb = new StringBuilder();
        for (var i = 0; i < fields.Length; i++)
        {
            var field = fields[i];
            sb.Append(field.Humanize());
            if (i != fields.Length - 1) sb.Append(", ");
        }
        
        return string.Format(combinationUniqueErrorTemplate, sb);
    }
    
    /// <summary>
    /// Only the exception and its direct InnerException are checked, so deeper nesting is not
    /// found.
    /// </summary>
    protected static bool TryToParse<TException>(Exception? ex, out TException? expectedException)
        where TException : Exception
    {
        var success = false;
        expectedException = default;

        if (ex is null)
        {
            success = false;
        }
        else if (ex is TException casted)
        {
            expectedException = casted;
            success = true;
        }
        else if (ex.InnerException is TException innerCase)
        {
            expectedException = innerCase;
            success = true;
        }

        return success;
    }
}
