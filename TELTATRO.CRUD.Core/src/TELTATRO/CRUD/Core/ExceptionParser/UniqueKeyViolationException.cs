namespace TELTATRO.CRUD.Core.ExceptionParser;

/// <summary>
/// A write broke a unique index; Fields are the field names taken from the index name.
/// </summary>
public class UniqueKeyViolationException : Exception
{
    public string IndexName { get; }
    public string[] Fields { get; }

    public UniqueKeyViolationException(string? message, string indexName, string[] fields, Exception? inner)
        : base(message, inner)
    {
        IndexName = indexName;
        Fields = fields;
    }
}
