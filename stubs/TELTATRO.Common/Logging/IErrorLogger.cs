// Stand-in for TELTATRO.Common.Logging of the maker's TELTATRO.Common library, written from its
// callers (the data sources and stores of 001, 002, 004, the components of 006, the clients of 009/010).
namespace TELTATRO.Common.Logging
{
    /// <summary>Context of a log entry: the tenant it concerns, if any.</summary>
    public sealed class LogMetaData
    {
        public static readonly LogMetaData None = new(null);

        private LogMetaData(string? tenantCode) => TenantCode = tenantCode;

        public string? TenantCode { get; }

        public static LogMetaData Create(string? tenantCode) => new(tenantCode);
    }

    public interface IEventLogger
    {
        void AddToErrorLog(Exception exception, LogMetaData? metaData = null);
        void AddToErrorLog(Exception exception, object? message, LogMetaData? metaData = null);
        void AddToErrorLog(Exception exception, object? message, string? hint, LogMetaData? metaData = null);
        void AddToErrorLog(string message, LogMetaData? metaData = null);
        void AddWarningToErrorLog(string message, LogMetaData? metaData = null);
        void AddToSystemLog(string message, LogMetaData? metaData = null);
    }

    /// <summary>The same logging calls under the name the data layer and the components use.</summary>
    public interface IErrorLogger : IEventLogger
    {
    }
}
