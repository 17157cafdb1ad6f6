/*
 * Sends each operation through the runner, then notifies every diagnostics observer in list order:
 * OnResponse on success before the response is returned, or OnError with the exception, which is
 * then rethrown with its original stack trace. Reachability is stored for callers but is not
 * checked before sending.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Sellerix.Protocol.Http.Client.RequestRunner.Diagnostics;
using Sellerix.Protocol.Http.Client.RequestRunner.Models;
using Sellerix.Protocol.Http.Client.RequestRunner.Reachability;
using Sellerix.Protocol.Http.Client.RequestRunner.Runner;
using Sellerix.Protocol.Http.Operations;

namespace Sellerix.Protocol.Http.Client.RequestRunner
{
    public class NetworkListener
    {
        public NetworkListener(IRequestRunnerLayer runner, IReachability reachability, IReadOnlyList<IDiagnostics> diagnostics)
        {
            Runner = runner;
            Reachability = reachability;
            Diagnostics = diagnostics;
        }

        public IRequestRunnerLayer Runner { get; }
        public IReachability Reachability { get; }
        public IReadOnlyList<IDiagnostics> Diagnostics { get; }

        public async Task<ResponseData> Send(IBaseHttpOperation operation, RequestData request, CancellationToken cancellationToken = default)
        {
            ResponseData response;
            try
            {
                response = await Runner.Run(operation, request, cancellationToken);
            }
            catch (Exception exception)
            {
                // An observer that throws here skips the remaining observers and replaces the
                // original exception.
                foreach (var diagnostics in Diagnostics)
                {
                    diagnostics.OnError(operation, request, exception);
                }
                throw;
            }

            // This runs outside the try, so a throwing OnResponse reaches the caller without any
            // OnError call.
            foreach (var diagnostics in Diagnostics)
            {
                diagnostics.OnResponse(operation, request, response);
            }
            return response;
        }
    }
}
