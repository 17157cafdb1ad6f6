/*
 * Test decorator: it waits any delay set for the operation's runtime type, then throws the
 * simulation's current exception if one is set, and otherwise forwards to the wrapped layer.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Sellerix.Protocol.Http.Client.Diagnostics;
using Sellerix.Protocol.Http.Client.RequestRunner.Models;
using Sellerix.Protocol.Http.Operations;

namespace Sellerix.Protocol.Http.Client.RequestRunner.Transport
{
    public class ExeptionSimulatedTransportLayer : IHttpTransportLayer
    {
        private readonly IHttpTransportLayer _base;
        private readonly RunnerExceptionSimulation _simulation;
        /// <summary>
        /// Keyed by exact type, so subclasses of a listed type get no delay.
        /// </summary>
        private readonly Dictionary<Type, TimeSpan> _delays;

        public ExeptionSimulatedTransportLayer(IHttpTransportLayer baseTransportLayer, RunnerExceptionSimulation simulation, Dictionary<Type, TimeSpan> delays)
        {
            _base = baseTransportLayer;
            _simulation = simulation;
            _delays = delays;
        }

        public async Task<ResponseData> Send(IBaseHttpOperation operation, RequestData request, CancellationToken cancellationToken = default)
        {
            if (_delays.TryGetValue(operation.GetType(), out var delay))
            {
                // Honours cancellation, so a runner timeout can fire during the delay.
                await Task.Delay(delay, cancellationToken);
            }
            // Read after the delay, so an exception set in the meantime still applies.
            var exception = _simulation.Exception;
            if (exception != null)
            {
                throw exception;
            }
            return await _base.Send(operation, request, cancellationToken);
        }
    }
}
