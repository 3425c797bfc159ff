/*
 * Looks up column definitions by exact SimplifiedName, and guards sequences that may be null. Both
 * lookup overloads validate the name first, then return the match, return null when the caller
 * allows it, or throw an exception that names the missing column.
 */
using TELTATRO.CRUD.Core.Columns;

namespace TELTATRO.CRUD.Core.Extensions;

public static class EnumerableExtensions
{
    public static IColumnDefinition GetColumnDefinitionForSimplifiedName(
        this IEnumerable<IColumnDefinition> columns, string simplifiedName, bool returnNullIfNotFound = false)
    {
        if (string.IsNullOrWhiteSpace(simplifiedName))
        {
            throw new ArgumentOutOfRangeException(nameof(simplifiedName), simplifiedName, "Argument must not be null or whitespace.");
        }

        if (columns == null)
        {
            throw new ArgumentNullException(nameof(columns));
        }
        
        // SingleOrDefault throws when two columns share the simplified name, so duplicates fail
        // even if returnNullIfNotFound is true. The comparison is ordinal and case-sensitive.
        var foundColumn = columns.SingleOrDefault(x => x.SimplifiedName == simplifiedName);
        // Null comes back only when nothing matched and the caller asked for null.
        if (foundColumn != null || returnNullIfNotFound) return foundColumn;

        throw new Exception($"Column '{simplifiedName}' not found");
    }
    
    // ReSharper disable once CheckNamespace
    public static IColumnDefinition GetColumnDefinitionForSimplifiedName<T>(
        this IDataList<T> dataList, string simplifiedName, bool returnNullIfNotFound = false)
    {
        if (string.IsNullOrWhiteSpace(simplifiedName))
        {
            throw new ArgumentOutOfRangeException(nameof(simplifiedName), simplifiedName, "Argument must not be null or whitespace.");
        }

        if (dataList.Columns == null)
        {
            throw new ArgumentNullException(nameof(dataList.Columns));
        }
        
        var foundColumn = dataList.Columns.SingleOrDefault(x => x.SimplifiedName == simplifiedName);
        if (foundColumn != null || returnNullIfNotFound) return foundColumn;

        throw new Exception($"Column '{simplifiedName}' not found in list of columns for {dataList.Name}");
    }
    
    /// <summary>
    /// as its name implies, returns true if NONE of the columns in the list, match the given simplified name
    /// </summary>
    public static bool NoneBySimplifiedName(this IEnumerable<IColumnDefinition> enumerable, string simplifiedName)
    {
        if (string.IsNullOrWhiteSpace(simplifiedName))
        {
            throw new ArgumentOutOfRangeException(nameof(simplifiedName), simplifiedName, "Argument must not be null or whitespace.");
        }

        // A null or empty sequence counts as having no match and returns true, but the name check
        // above still runs first.
        if (enumerable == null) return true;
        return enumerable.All(x => x.SimplifiedName != simplifiedName);
    }
    
    /// <summary>
    /// Lets callers iterate a sequence that may be null without checking it; a non-null source is
    /// returned as it is.
    /// </summary>
    public static IEnumerable<T> OrEmpty<T>(this IEnumerable<T> source)
    {
        if (source == null)
        {
            return Enumerable.Empty<T>();
        }
        return source;
    }
}
