// Stand-in for TELTATRO.Common.ErrorHandling of the maker's TELTATRO.Common library, written from
// its callers (010's response extensions, 006's error handling).
namespace TELTATRO.Common.ErrorHandling
{
    /// <summary>The error body a service answers a failed call with.</summary>
    public class ServiceErrorResponse
    {
        public string? FriendlyMessage { get; set; }
        public string? DebugMessage { get; set; }
        public DateTime Timestamp { get; set; }
        public string? Trace { get; set; }
        public string? Source { get; set; }
    }
}

namespace TELTATRO.Common.ErrorHandling.Exceptions
{
    /// <summary>A failed service call; its message is the service's friendly message.</summary>
    public class GeneralServiceException : Exception
    {
        public GeneralServiceException(ServiceErrorResponse serviceErrorResponse)
            : base(serviceErrorResponse?.FriendlyMessage)
        {
            ServiceErrorResponse = serviceErrorResponse;
        }

        public ServiceErrorResponse ServiceErrorResponse { get; }
    }

    /// <summary>The service answered 404 for the address.</summary>
    public class NotFoundServiceException : Exception
    {
        public NotFoundServiceException(string? address) : base($"Not found: {address}")
        {
            Address = address;
        }

        public string? Address { get; }
    }
}
