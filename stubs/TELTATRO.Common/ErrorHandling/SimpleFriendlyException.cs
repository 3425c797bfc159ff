// Stand-in for TELTATRO.Common.ErrorHandling.Exceptions of the maker's TELTATRO.Common library,
// written from 006's callers (the DataGrid family reports failures as SimpleFriendlyException and
// shows GetBestRelevantMessage(); AddOne/EditOne read it from a GeneralServiceException).
namespace TELTATRO.Common.ErrorHandling.Exceptions
{
    /// <summary>
    /// A failure told to a user: what went wrong (<see cref="Error"/>) and what to do about it
    /// (<see cref="SuggestedAction"/>). <see cref="Exception.Message"/> keeps the technical message
    /// and <see cref="Exception.InnerException"/> the original exception.
    /// </summary>
    public class SimpleFriendlyException : Exception
    {
        public SimpleFriendlyException(string error, string suggestedAction, string message, Exception? inner)
            : base(message, inner)
        {
            Error = error;
            SuggestedAction = suggestedAction;
        }

        public string Error { get; }

        public string SuggestedAction { get; }
    }

    public static class ExceptionMessageExtensions
    {
        /// <summary>
        /// The message best shown to a user: for a SimpleFriendlyException its error followed by its
        /// suggested action; for a GeneralServiceException the service's friendly message, else its
        /// debug message; otherwise (and as a fallback) the first non-blank message from the
        /// exception down through its inner exceptions, skipping the wrappers that only say that
        /// something inner failed (AggregateException, TargetInvocationException).
        /// </summary>
        public static string GetBestRelevantMessage(this Exception exception)
        {
            switch (exception)
            {
                case SimpleFriendlyException friendly when !string.IsNullOrWhiteSpace(friendly.Error):
                    return string.IsNullOrWhiteSpace(friendly.SuggestedAction)
                        ? friendly.Error.Trim()
                        : $"{friendly.Error.Trim()} {friendly.SuggestedAction.Trim()}";
                case GeneralServiceException service when service.ServiceErrorResponse != null:
                    if (!string.IsNullOrWhiteSpace(service.ServiceErrorResponse.FriendlyMessage))
                        return service.ServiceErrorResponse.FriendlyMessage;
                    if (!string.IsNullOrWhiteSpace(service.ServiceErrorResponse.DebugMessage))
                        return service.ServiceErrorResponse.DebugMessage;
                    break;
            }

            for (var current = exception; current != null; current = current.InnerException)
            {
                if (current is AggregateException or System.Reflection.TargetInvocationException && current.InnerException != null)
                    continue;
                if (!string.IsNullOrWhiteSpace(current.Message))
                    return current.Message;
            }

            return exception.GetType().Name;
        }
    }
}
