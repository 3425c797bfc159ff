/*
 * Registers log capture: when enabled, a bounded buffer of the given capacity plus a logger
 * provider that feeds it; otherwise only a buffer that stores nothing.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;

namespace TELTATRO.CRUD.InfrastructureCommon.Diagnostics;

public static class LogBufferSetup
{
    public static IServiceCollection AddLogBuffer(this IServiceCollection services, bool isEnabled, int capacity = 5000)
    {
        if (isEnabled)
        {
            // TryAdd keeps any ILogBuffer registered earlier, in which case capacity is ignored;
            // TryAddEnumerable stops a repeat call from adding a second provider.
            services.TryAddSingleton<ILogBuffer>(_ => new LogBuffer(capacity));
            services.TryAddEnumerable(ServiceDescriptor.Singleton<ILoggerProvider, LogBufferLoggerProvider>());
        }
        else
        {
            // A no-op buffer keeps ILogBuffer resolvable when capture is disabled.
            services.TryAddSingleton<ILogBuffer>(_ => NullLogBuffer.Instance);
        }
        return services;
    }

    private sealed class NullLogBuffer : ILogBuffer
    {
        public static readonly NullLogBuffer Instance = new();
        public int Capacity => 0;
        public long CurrentSeq => 0;
        public void Add(LogEntry entry) { }
        public IReadOnlyList<LogEntry> GetSince(long afterSeq, int max = 1000) => Array.Empty<LogEntry>();
    }
}
