/*
 * Keeps the newest log entries in a fixed-size ring and numbers each one with a rising sequence,
 * so readers can poll for what is new. Add and GetSince take the same lock, and once the ring is
 * full each write overwrites the oldest entry.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace TELTATRO.CRUD.InfrastructureCommon.Diagnostics;

/// <summary>Entrada de log capturada por LogBuffer.</summary>
public sealed class LogEntry
{
    public long Seq { get; init; }
    public DateTimeOffset Timestamp { get; init; }
    public string Level { get; init; } = "";
    public string Category { get; init; } = "";
    public string Message { get; init; } = "";
    public string? Exception { get; init; }
}

/// <summary>Buffer circular thread-safe para logs capturados.</summary>
public interface ILogBuffer
{
    void Add(LogEntry entry);
    IReadOnlyList<LogEntry> GetSince(long afterSeq, int max = 1000);
    long CurrentSeq { get; }
    int  Capacity { get; }
}

/// <summary>Implementación thread-safe con buffer circular.</summary>
public sealed class LogBuffer : ILogBuffer
{
    private readonly LogEntry?[] _ring;
    private readonly object _lock = new();
    private long _seq;
    private int  _count;
    private int  _head; // next write position

    public LogBuffer(int capacity = 5000)
    {
        if (capacity <= 0) throw new ArgumentOutOfRangeException(nameof(capacity));
        _ring = new LogEntry?[capacity];
    }

    public int  Capacity   => _ring.Length;
    public long CurrentSeq => Interlocked.Read(ref _seq);

    public void Add(LogEntry entry)
    {
        lock (_lock)
        {
            // Sequences start at 1 and are assigned here, so any Seq the caller set is ignored and
            // a fresh copy is stored.
            var seq = ++_seq;
            _ring[_head] = new LogEntry
            {
                Seq       = seq,
                Timestamp = entry.Timestamp,
                Level     = entry.Level,
                Category  = entry.Category,
                Message   = entry.Message,
                Exception = entry.Exception,
            };
            // With capacity 3, after five adds _head is 5 % 3 = 2 and _count stays 3, so the next
            // write replaces the slot holding sequence 3.
            _head = (_head + 1) % _ring.Length;
            if (_count < _ring.Length) _count++;
        }
    }

    public IReadOnlyList<LogEntry> GetSince(long afterSeq, int max = 1000)
    {
        lock (_lock)
        {
            if (_count == 0) return Array.Empty<LogEntry>();

            // oldest entry position
            var start = (_head - _count + _ring.Length) % _ring.Length;
            var result = new List<LogEntry>(Math.Min(_count, max));
            // Walks from oldest to newest. In the example above, start is (2 - 3 + 3) % 3 = 2,
            // giving sequences 3, 4, 5. If afterSeq is older than the oldest kept entry, the
            // result simply begins at that entry.
            for (var i = 0; i < _count; i++)
            {
                var entry = _ring[(start + i) % _ring.Length];
                if (entry is null || entry.Seq <= afterSeq) continue;
                result.Add(entry);
                if (result.Count >= max) break;
            }
            return result;
        }
    }
}
