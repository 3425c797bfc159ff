/*
 * Keeps the most recent log entries in a fixed-size ring, overwriting the oldest once full, and
 * stamps each with an increasing sequence number. Add and GetSince share one lock; a poller passes
 * the last Seq it saw to GetSince and receives only newer entries in insertion order.
 */
namespace TELTATRO.CRUD.InfrastructureCommon.Diagnostics;

public sealed class LogBuffer : ILogBuffer
{
    private readonly LogEntry[] _ring;
    private readonly object _lock = new();
    /// <summary>
    /// Last issued sequence; it starts at zero, so the first entry gets 1 and GetSince(0) returns
    /// everything held.
    /// </summary>
    private long _seq;
    private int _count;
    private int _head;

    public LogBuffer(int capacity = 5000)
    {
        if (capacity <= 0)
            throw new ArgumentOutOfRangeException(nameof(capacity));

        _ring = new LogEntry[capacity];
    }

    public int Capacity => _ring.Length;
    public long CurrentSeq => Interlocked.Read(ref _seq);

    public void Add(LogEntry entry)
    {
        lock (_lock)
        {
            var seq = ++_seq;
            var assigned = new LogEntry
            {
                Seq = seq,
                Timestamp = entry.Timestamp,
                Level = entry.Level,
                Category = entry.Category,
                Message = entry.Message,
                Exception = entry.Exception,
            };

            _ring[_head] = assigned;
            // With capacity 3 and five adds, _head ends at 2 and _count at 3, so GetSince reads
            // slots 2, 0, 1 holding Seq 3, 4, 5.
            _head = (_head + 1) % _ring.Length;
            if (_count < _ring.Length) _count++;
        }
    }

    public IReadOnlyList<LogEntry> GetSince(long afterSeq, int max = 1000)
    {
        lock (_lock)
        {
            if (_count == 0) return Array.Empty<LogEntry>();
            // The ring's oldest entry sits at (_head - _count + capacity) % capacity. The physical
            // index wraps, but iterating a logical offset preserves insertion order.
            var start = (_head - _count + _ring.Length) % _ring.Length;
            var list = new List<LogEntry>(Math.Min(_count, max));
            for (var i = 0; i < _count; i++)
            {
                var item = _ring[(start + i) % _ring.Length];
                if (item != null && item.Seq > afterSeq)
                {
                    list.Add(item);
                    if (list.Count >= max) break;
                }
            }
            return list;
        }
    }
}
