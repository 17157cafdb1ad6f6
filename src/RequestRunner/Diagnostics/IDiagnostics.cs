/*
 * Observers that NetworkListener calls once per send: OnResponse after a successful run, or
 * OnError with the exception before it is rethrown. EmptyDiagnostics ignores both, and
 * SellerixLogDiagnostics writes one line through its logger.
 */
using System;
using Sellerix.Logger;
using Sellerix.Protocol.Http.Client.RequestRunner.Models;
using Sellerix.Protocol.Http.Operations;

namespace Sellerix.Protocol.Http.Client.RequestRunner.Diagnostics
{
    public interface IDiagnostics
    {
        void OnResponse(IBaseHttpOperation operation, RequestData request, ResponseData response);
        void OnError(IBaseHttpOperation operation, RequestData request, Exception exception);
    }

    public class EmptyDiagnostics : IDiagnostics
    {
        /// <summary>
        /// One shared instance is enough because the class holds no state.
        /// </summary>
        public static readonly EmptyDiagnostics Instance = new EmptyDiagnostics();

        public void OnResponse(IBaseHttpOperation operation, RequestData request, ResponseData response)
        {
        }

        public void OnError(IBaseHttpOperation operation, RequestData request, Exception exception)
        {
        }
    }

    public class SellerixLogDiagnostics : IDiagnostics
    {
        private readonly Logger<SellerixLogDiagnostics> _logger;

        public SellerixLogDiagnostics(Logger<SellerixLogDiagnostics> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Writes e.g. "Operation .../hello: 200", which is the runtime type name, the URL and the
        /// numeric status.
        /// </summary>
        public void OnResponse(IBaseHttpOperation operation, RequestData request, ResponseData response)
            => _logger.Info($"{operation.GetType().Name} {request.Url}: {(int) response.StatusCode}");

        /// <summary>
        /// Interpolates the whole exception, so the log line includes its type, message and stack
        /// trace.
        /// </summary>
        public void OnError(IBaseHttpOperation operation, RequestData request, Exception exception)
            => _logger.Error($"{operation.GetType().Name} {request.Url} failed: {exception}");
    }
}
