/*
 * Record held in the log buffer; Level holds the LogLevel name and Exception its full text, null
 * when none was logged.
 */
namespace TELTATRO.CRUD.InfrastructureCommon.Diagnostics;

/// <summary>
/// One captured log record. <see cref="Seq"/> is a monotonic sequence used to
/// poll incrementally.
/// </summary>
public sealed class LogEntry
{
    public long Seq { get; init; }
    public DateTimeOffset Timestamp { get; init; }
    public string Level { get; init; } = "";
    public string Category { get; init; } = "";
    public string Message { get; init; } = "";
    public string? Exception { get; init; }
}
