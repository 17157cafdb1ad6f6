/*
 * Argument objects for the builder's factory delegates: each carries the shared configuration plus
 * what its stage needs, such as the layer being wrapped or the finished transport. Only the
 * builder sets the internal setters; factories read them.
 */
using System.Net.Http;
using System.Threading;
using Sellerix.Logger;
using Sellerix.Protocol.Http.Client.RequestRunner.Configuration;
using Sellerix.Protocol.Http.Client.RequestRunner.Reachability;
using Sellerix.Protocol.Http.Client.RequestRunner.Transport;

namespace Sellerix.Protocol.Http.Client.RequestRunner.ListenerBuilder.Contexts
{
    public abstract class CreationContext
    {
        public NetworkingConfiguration Configuration { get; internal set; }

        /// <summary>
        /// Loggers hold no state, so a new one per call is enough.
        /// </summary>
        public Logger<T> CreateLogger<T>() => new Logger<T>();
    }

    public class TransportLayerCreationContext : CreationContext
    {
        /// <summary>
        /// Null for the WithTransport factory; for each decorator it is the previously built layer.
        /// </summary>
        public IHttpTransportLayer BaseTransportLayer { get; internal set; }

        /// <summary>
        /// Builds a new client and handler per call; Configuration must already be set.
        /// </summary>
        public HttpClient HttpClientFactory()
        {
            var handler = new HttpClientHandler
            {
                AutomaticDecompression = Configuration.ContentEncoding,
                MaxConnectionsPerServer = Configuration.MaxConnections
            };
            if (Configuration.IgnoreTLS)
            {
                handler.ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator;
            }
            return new HttpClient(handler);
        }
    }

    public class RunnerCreationContext : CreationContext
    {
        public IHttpTransportLayer TransportLayer { get; internal set; }
        public CancellationToken? GlobalCancelationToken { get; internal set; }
    }

    public class ReachibilityCreationContext : CreationContext
    {
        public IReachability BaseReachability { get; internal set; }
    }

    public class DiagnosticsCreationContext : CreationContext
    {
    }
}
