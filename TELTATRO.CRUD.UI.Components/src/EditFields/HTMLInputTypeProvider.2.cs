/*
 * Decides which input type a field actually gets. The preferred type is kept only when the type
 * map lists the column's type for it, compared by display name. Otherwise a fallback is chosen
 * from the column type, and the substitution is written to the system log.
 */
using TELTATRO.Common.Logging;
using TELTATRO.Common.OtherExtensions;

namespace TELTATRO.CRUD.UI.Components.EditFields;

public class HTMLInputTypeProvider : IHTMLInputTypeProvider
{
    private readonly IErrorLogger _errorLogger;

    public HTMLInputTypeProvider(IErrorLogger errorLogger) =>
        _errorLogger = errorLogger;

    public DataInputType GetValidHTMLInputType(string fieldName, DataInputType preferredInputType, Type columnType)
    {
        var match = _typesMap.FirstOrDefault(x =>
            x.Key == preferredInputType && x.Value.Any(t => t.GetDisplayName() == columnType.GetDisplayName()));

        var defaultInputType = DataInputType.Text;
        // When nothing matches, FirstOrDefault returns the default KeyValuePair, whose Value is
        // null, so a real entry never compares equal to it.
        if (!match.Equals(default(KeyValuePair<DataInputType, Type[]>)))
        {
            defaultInputType = match.Key;
        }
        else
        {
            // Numeric columns fall back to Number, TimeSpan columns to Time, and all others to
            // Text. For example, preferring Email for an int column yields Number and a log entry.
            if (columnType.IsNumber())
            {
                defaultInputType = DataInputType.Number;
            }
            else if (columnType.GetDisplayName() == "TimeSpan")
            {
                defaultInputType = DataInputType.Time;
            }

            _errorLogger.AddToSystemLog(
                $"The required html input type '{preferredInputType}' is not valid for field '{fieldName}' of type '{columnType.GetDisplayName()}! '{defaultInputType}' is choosen automatically!", LogMetaData.None);
        }
        return defaultInputType;
    }

    /// <summary>
    /// Time has no entry, so a Time preference always goes through the fallback and is logged.
    /// String appears under Number and Currency, so a string column can be edited as a number.
    /// </summary>
    private static readonly Dictionary<DataInputType, Type[]> _typesMap = new()
    {
        { DataInputType.Email, new[] { typeof(string) } },
        {
            DataInputType.Number, new[]
        {
                typeof(string),
                typeof(short),
                typeof(short?),
                typeof(int),
                typeof(int?),
                typeof(long),
                typeof(long?),
                typeof(float),
                typeof(float?),
                typeof(double),
                typeof(double?),
                typeof(decimal),
                typeof(decimal?)
            }
        },
        {
            DataInputType.Currency, new[]
        {
                typeof(string),
                typeof(short),
                typeof(short?),
                typeof(int),
                typeof(int?),
                typeof(long),
                typeof(long?),
                typeof(float),
                typeof(float?),
                typeof(double),
                typeof(double?),
                typeof(decimal),
                typeof(decimal?)
            }
        },
        { DataInputType.Tel, new[] { typeof(string) } },
        { DataInputType.Text, new[] { typeof(string) } },
        { DataInputType.Url, new[] { typeof(string) } },
        { DataInputType.Wysiwyg, new[] { typeof(string) } }
    };
}
