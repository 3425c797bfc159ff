/*
 * Contract met by the ring-backed LogBuffer and by the no-op buffer used when capture is off.
 */
namespace TELTATRO.CRUD.InfrastructureCommon.Diagnostics;

/// <summary>
/// Thread-safe bounded ring buffer of recent log entries.
/// </summary>
public interface ILogBuffer
{
    void Add(LogEntry entry);
    IReadOnlyList<LogEntry> GetSince(long afterSeq, int max = 1000);
    long CurrentSeq { get; }
    int Capacity { get; }
}
