/*
 * Checks the in-memory log buffer that AddLogBuffer registers. Entries written through ILogger
 * reach ILogBuffer with rising sequence numbers, and GetSince returns the entries after a given
 * number, bounded by the capacity and an optional max.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using TELTATRO.CRUD.InfrastructureCommon.Diagnostics;
using Xunit;

namespace TELTATRO.CRUD.Tests.Foundation;

public class LogBufferTests
{
    [Fact]
    public void What_is_logged_comes_back_from_the_buffer_after_a_sequence_number()
    {
        // The capacity is 3, so only the last three of the five entries are kept.
        using var provider = new ServiceCollection().AddLogging().AddLogBuffer(true, 3).BuildServiceProvider();
        var logger = provider.GetRequiredService<ILoggerFactory>().CreateLogger("Orders");
        var buffer = provider.GetRequiredService<ILogBuffer>();

        logger.LogWarning("first {Number}", 1);
        var seen = buffer.CurrentSeq;
        for (var i = 2; i <= 5; i++) logger.LogInformation("entry {Number}", i);

        // seen is the number of the first entry, which leaves entries 2 to 5 as newer. Entry 2 has
        // already been pushed out, so entries 3 to 5 come back with their arguments rendered into
        // the message.
        var since = buffer.GetSince(seen);
        Assert.Equal(new[] { "entry 3", "entry 4", "entry 5" }, since.Select(e => e.Message));
        Assert.Equal(("Information", "Orders"), (since[0].Level, since[0].Category));
        // max caps how many entries are returned.
        Assert.Equal(2, buffer.GetSince(0, max: 2).Count);
    }

    [Fact]
    public void A_disabled_buffer_keeps_nothing()
    {
        // With false the buffer is still registered, but nothing that is logged reaches it. The
        // constructor refuses a capacity of 0.
        using var provider = new ServiceCollection().AddLogging().AddLogBuffer(false).BuildServiceProvider();
        provider.GetRequiredService<ILoggerFactory>().CreateLogger("Orders").LogError("lost");
        Assert.Empty(provider.GetRequiredService<ILogBuffer>().GetSince(0));
        Assert.Throws<ArgumentOutOfRangeException>(() => new LogBuffer(0));
    }
}
