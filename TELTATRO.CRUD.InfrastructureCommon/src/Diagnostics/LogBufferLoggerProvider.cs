/*
 * Logging provider that copies records from every category into the shared log buffer, tagging
 * each with level name, category, UTC time and formatted message. The buffer assigns the sequence
 * number, so the loggers created here need no coordination among themselves.
 */
using Microsoft.Extensions.Logging;

namespace TELTATRO.CRUD.InfrastructureCommon.Diagnostics;

public sealed class LogBufferLoggerProvider : ILoggerProvider
{
    private readonly ILogBuffer _buffer;

    public LogBufferLoggerProvider(ILogBuffer buffer)
    {
        _buffer = buffer;
    }

    public ILogger CreateLogger(string categoryName) => new LogBufferLogger(_buffer, categoryName);

    public void Dispose() { }

    private sealed class LogBufferLogger : ILogger
    {
        private readonly ILogBuffer _buffer;
        private readonly string _category;

        public LogBufferLogger(ILogBuffer buffer, string category)
        {
            _buffer = buffer;
            _category = category;
        }

        /// <summary>
        /// Scopes are ignored; one shared no-op scope is returned so BeginScope allocates nothing.
        /// </summary>
        public IDisposable BeginScope<TState>(TState state) where TState : notnull => NullScope.Instance;

        /// <summary>
        /// Every level except None is captured here.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

        public void Log<TState>(
            LogLevel logLevel,
            EventId eventId,
            TState state,
            Exception? exception,
            Func<TState, Exception?, string> formatter)
        {
            if (!IsEnabled(logLevel)) return;

            // Formatting happens before the check below because that check tests the formatted
            // text.
            var message = formatter(state, exception);

            // Skip HTTP client records for the log polling endpoint itself so the buffer
            // is not filled with its own polling traffic.
            if (_category.StartsWith("System.Net.Http.HttpClient", StringComparison.Ordinal)
                && message.Contains("/Diagnostics/Logs", StringComparison.Ordinal))
            {
                return;
            }

            // Seq is left unset here; LogBuffer.Add replaces it with the next sequence number.
            _buffer.Add(new LogEntry
            {
                Timestamp = DateTimeOffset.UtcNow,
                Level = logLevel.ToString(),
                Category = _category,
                Message = message,
                Exception = exception?.ToString(),
            });
        }

        private sealed class NullScope : IDisposable
        {
            public static readonly NullScope Instance = new();
            public void Dispose()
            {
            }
        }
    }
}
