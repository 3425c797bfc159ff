/*
 * A message handler in the HTTP pipeline that passes each request on and, in debug mode, logs the
 * response URL, reason phrase and full body. Refused connections and aborted connections are
 * logged as errors and rethrown as CouldNotConnectException. The debug flag is read once, when the
 * handler is built.
 */
using TELTATRO.Common.Logging;
using TELTATRO.CRUD.Auth.Configuration;
using TELTATRO.CRUD.DataAccess.Exceptions;

namespace TELTATRO.CRUD.UI.DataAccess.Infrastructure;

public class LoggingDelegatingHandler : DelegatingHandler
{
    private readonly IEventLogger _eventLogger;
    private readonly bool _isDebugMode;

    public LoggingDelegatingHandler(IEventLogger eventLogger, ICRUDAuthConfiguration crudAuthConfiguration)
    {
        _eventLogger = eventLogger;
        // Because the flag is copied at construction, a later change to the configuration does not
        // affect this instance.
        _isDebugMode = crudAuthConfiguration.DebugMode;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        try
        {
            var response = await base.SendAsync(request, cancellationToken);

            var contentResponse = await response.Content.ReadAsStringAsync(cancellationToken);
            
            if (_isDebugMode)
            {
                _eventLogger.AddToSystemLog(
                    $"SendAsync({request.RequestUri?.AbsoluteUri ?? "'No AbsoluteUri in this request!'"}) response reason: {response.ReasonPhrase}, content: {contentResponse}");
            }
            
            return response;
        }
        catch (HttpRequestException hre)
            when (hre.InnerException is System.Net.Sockets.SocketException
                      { SocketErrorCode: System.Net.Sockets.SocketError.ConnectionRefused })
        {
            _eventLogger.AddToErrorLog(hre,
                $"Unable to connect to '{request.RequestUri}'. Please check the configuration to ensure the correct URL");

            // The original exception is not attached to the new one, so its details appear only in
            // the error log.
            throw new CouldNotConnectException();
        }
        catch (TaskCanceledException tce) when (tce.InnerException is IOException)
        {
            _eventLogger.AddToErrorLog(tce, $"Connection to {request.RequestUri} is aborted");
            throw new CouldNotConnectException();
        }
    }
}
