/*
 * Registers log capture in the service container. When enabled, it adds a real ring buffer plus
 * the logger provider that fills it. Otherwise it adds a do-nothing buffer, so code that depends
 * on ILogBuffer still resolves.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;

namespace TELTATRO.CRUD.InfrastructureCommon.Diagnostics;

/// <summary>Extensiones DI para registrar LogBuffer + LogBufferLoggerProvider.</summary>
public static class LogBufferSetup
{
    public static IServiceCollection AddLogBuffer(
        this IServiceCollection services,
        bool isEnabled,
        int capacity = 5000)
    {
        if (isEnabled)
        {
            // TryAdd keeps any earlier ILogBuffer registration. The factory runs on first resolve,
            // so a capacity of zero or less throws then, not here.
            services.TryAddSingleton<ILogBuffer>(_ => new LogBuffer(capacity));
            // TryAddEnumerable stops a second call from registering the provider twice.
            services.TryAddEnumerable(ServiceDescriptor.Singleton<ILoggerProvider, LogBufferLoggerProvider>());
        }
        else
        {
            services.TryAddSingleton<ILogBuffer>(_ => NullLogBuffer.Instance);
        }

        return services;
    }

    private sealed class NullLogBuffer : ILogBuffer
    {
        public static readonly NullLogBuffer Instance = new();

        public int  Capacity   => 0;
        public long CurrentSeq => 0;
        public void Add(LogEntry entry) { }
        public IReadOnlyList<LogEntry> GetSince(long afterSeq, int max = 1000)
            => Array.Empty<LogEntry>();
    }
}
