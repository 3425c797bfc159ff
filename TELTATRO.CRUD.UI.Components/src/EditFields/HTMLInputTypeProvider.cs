/*
 * Checks a requested input type against the column's data type and returns one the column can
 * hold. A static map lists the column types each input type accepts, and a match keeps the
 * request. Otherwise numeric columns become Number, columns whose type display name is "TimeSpan"
 * become Time, and all others become Text. Every such fallback is written to the system log.
 */
using TELTATRO.Common.Logging;
using TELTATRO.Common.OtherExtensions;
using TELTATRO.CRUD.Core.Columns;

namespace TELTATRO.CRUD.UI.Components.EditFields;

public class HTMLInputTypeProvider : IHTMLInputTypeProvider
{
    /// <summary>
    /// Types are compared by display name, which is why nullable and non-nullable forms are both
    /// listed. Input types absent from the map, such as Time, never match and always fall back.
    /// </summary>
    private static readonly Dictionary<DataInputType, Type[]> _typesMap = new()
    {
        // this is the dictionary for the valid column types per html input type
        // strings can be handled with all types in any case
        { DataInputType.Email, [typeof(string)] },
        { DataInputType.MultiEmail, [typeof(string)] },
        {
            DataInputType.Number,
            [
                typeof(string),
                typeof(Int16),
                typeof(Int16?),
                typeof(Int32),
                typeof(Int32?),
                typeof(Int64),
                typeof(Int64?),
                typeof(Single),
                typeof(Single?),
                typeof(double),
                typeof(double?),
                typeof(decimal),
                typeof(decimal?)
            ]
        },
        {
            DataInputType.Currency,
            [
                typeof(string),
                typeof(Int16),
                typeof(Int16?),
                typeof(Int32),
                typeof(Int32?),
                typeof(Int64),
                typeof(Int64?),
                typeof(Single),
                typeof(Single?),
                typeof(double),
                typeof(double?),
                typeof(decimal),
                typeof(decimal?)
            ]
        },
        { DataInputType.Tel, [typeof(string)] },
        { DataInputType.Text, [typeof(string)] },
        { DataInputType.Url, [typeof(string)] },
        { DataInputType.Wysiwyg, [typeof(string)] }
    };

    private readonly IErrorLogger _errorLogger;

    public HTMLInputTypeProvider(IErrorLogger errorLogger)
    {
        _errorLogger = errorLogger;
    }

    public DataInputType GetValidHTMLInputType(string fieldName, DataInputType preferredInputType,
        Type columnType)
    {
        // Finds the entry whose key is the requested type and whose list contains a type with the
        // same display name as the column type.
        var match = _typesMap.FirstOrDefault(x =>
            x.Key == preferredInputType && x.Value.Any(t => t.GetDisplayName() == columnType.GetDisplayName()));

        var usedInputType = DataInputType.Text;
        // FirstOrDefault returns the default pair when nothing matches, so equality with default
        // means no match was found.
        if (!match.Equals(default(KeyValuePair<DataInputType, Type[]>)))
        {
            usedInputType = match.Key;
        }
        else
        {
            // some BLICKs were created assuming decimals, ints, .. to be editable as a text;
            // for legacy purposes we auto-correct them. The column type determines how to edit it.
            if (columnType.IsNumber())
                usedInputType = DataInputType.Number;
            else if (columnType.GetDisplayName() == "TimeSpan")
                usedInputType = DataInputType.Time;

            // Logged on every fallback, even when the result equals the request; for example,
            // Email on an int column yields Number plus a log entry.
            _errorLogger.AddToSystemLog(
                $"The required html input type '{preferredInputType}' is not valid for field '{fieldName}' of type '{columnType.GetDisplayName()}! '{usedInputType}' is choosen automatically!",
                LogMetaData.None);
        }

        return usedInputType;
    }
}
