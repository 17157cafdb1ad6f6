/*
 * Runner layer between the listener and the transport. TaskRequestRunner links its global token
 * with the per-call token, adds a timeout in milliseconds and sends through the transport. A
 * cancellation that neither token asked for is reported as a TimeoutException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Sellerix.Protocol.Http.Client.RequestRunner.Models;
using Sellerix.Protocol.Http.Client.RequestRunner.Transport;
using Sellerix.Protocol.Http.Operations;

namespace Sellerix.Protocol.Http.Client.RequestRunner.Runner
{
    public interface IRequestRunnerLayer
    {
        Task<ResponseData> Run(IBaseHttpOperation operation, RequestData request, CancellationToken cancellationToken = default);
    }

    public class TaskRequestRunner : IRequestRunnerLayer
    {
        private readonly IHttpTransportLayer _transport;
        private readonly int _timeout;
        private readonly CancellationToken _cancellationToken;

        public TaskRequestRunner(IHttpTransportLayer transport, int timeout, CancellationToken cancellationToken)
        {
            _transport = transport;
            _timeout = timeout;
            _cancellationToken = cancellationToken;
        }

        public async Task<ResponseData> Run(IBaseHttpOperation operation, RequestData request, CancellationToken cancellationToken = default)
        {
            // Cancels when either token does; disposing the source also stops the timer.
            using var source = CancellationTokenSource.CreateLinkedTokenSource(_cancellationToken, cancellationToken);
            // For example, 5000 cancels after five seconds, and -1 means no timeout.
            source.CancelAfter(_timeout);
            try
            {
                return await _transport.Send(operation, request, source.Token);
            }
            catch (OperationCanceledException) when (!_cancellationToken.IsCancellationRequested && !cancellationToken.IsCancellationRequested)
            {
                throw new TimeoutException($"{operation.GetType().Name} to {request.Url} timed out after {_timeout} ms");
            }
        }
    }
}
