/*
 * Feeds each message written through Microsoft.Extensions.Logging into the shared ILogBuffer. The
 * provider gives each category a small logger bound to the same buffer. That logger formats the
 * message, drops the poll traffic noted below, and adds an entry stamped with the current UTC
 * time.
 */
using System;
using Microsoft.Extensions.Logging;

namespace TELTATRO.CRUD.InfrastructureCommon.Diagnostics;

/// <summary>Proveedor de logging que redirige entradas al <see cref="ILogBuffer"/>.</summary>
public sealed class LogBufferLoggerProvider : ILoggerProvider
{
    private readonly ILogBuffer _buffer;

    public LogBufferLoggerProvider(ILogBuffer buffer)
    {
        _buffer = buffer;
    }

    public ILogger CreateLogger(string categoryName)
        => new LogBufferLogger(_buffer, categoryName);

    /// <summary>
    /// The buffer is injected rather than created here, so there is nothing to release.
    /// </summary>
    public void Dispose() { }

    private sealed class LogBufferLogger : ILogger
    {
        private readonly ILogBuffer _buffer;
        private readonly string     _category;

        public LogBufferLogger(ILogBuffer buffer, string category)
        {
            _buffer   = buffer;
            _category = category;
        }

        /// <summary>
        /// Scopes are accepted but not recorded. The same no-op instance is returned for every
        /// call.
        /// </summary>
        public IDisposable? BeginScope<TState>(TState state) => NullScope.Instance;

        /// <summary>
        /// Every level except None is captured.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state,
            Exception? exception, Func<TState, Exception?, string> formatter)
        {
            if (!IsEnabled(logLevel)) return;

            var message = formatter(state, exception);

            // Excluir HttpClient peticiones a /Diagnostics/Logs para no ver el poll de self-reporting.
            if (_category.StartsWith("System.Net.Http.HttpClient", StringComparison.Ordinal)
                && message.Contains("/Diagnostics/Logs", StringComparison.Ordinal))
                return;

            // Seq is left unset because the buffer assigns it. Level is the enum name, such as
            // Warning, and Exception holds the full ToString text.
            _buffer.Add(new LogEntry
            {
                Timestamp = DateTimeOffset.UtcNow,
                Level     = logLevel.ToString(),
                Category  = _category,
                Message   = message,
                Exception = exception?.ToString(),
            });
        }

        private sealed class NullScope : IDisposable
        {
            public static readonly NullScope Instance = new();
            public void Dispose() { }
        }
    }
}
