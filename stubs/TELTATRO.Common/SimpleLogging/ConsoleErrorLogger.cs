// Stand-in for TELTATRO.Common.SimpleLogging.Console of the maker's TELTATRO.Common library:
// a logger that writes each entry as one line to the standard error stream.
using TELTATRO.Common.Logging;

namespace TELTATRO.Common.SimpleLogging.Console
{
    public class ConsoleErrorLogger : IErrorLogger
    {
        public void AddToErrorLog(Exception exception, LogMetaData? metaData = null) => Write("ERROR", exception.ToString(), metaData);

        public void AddToErrorLog(Exception exception, object? message, LogMetaData? metaData = null) => Write("ERROR", $"{message}: {exception}", metaData);

        public void AddToErrorLog(Exception exception, object? message, string? hint, LogMetaData? metaData = null) => Write("ERROR", $"{message} ({hint}): {exception}", metaData);

        public void AddToErrorLog(string message, LogMetaData? metaData = null) => Write("ERROR", message, metaData);

        public void AddWarningToErrorLog(string message, LogMetaData? metaData = null) => Write("WARNING", message, metaData);

        public void AddToSystemLog(string message, LogMetaData? metaData = null) => Write("INFO", message, metaData);

        private static void Write(string level, string text, LogMetaData? metaData) =>
            System.Console.Error.WriteLine($"{DateTime.UtcNow:O} {level}{(metaData?.TenantCode is { } tenant ? $" [{tenant}]" : "")} {text}");
    }
}
