/*
 * Collects factory delegates per layer and, in Build, runs them in a fixed order to assemble a
 * NetworkListener. The transport factory runs first, then each transport decorator in the order
 * added, each wrapping the layer built so far; the runner factory then gets the outermost
 * transport. Reachability follows the same pattern but may start from null, and each diagnostics
 * factory runs once on its own. With methods replace an earlier factory, Add methods append, and
 * all of them return the builder for chaining.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Sellerix.Protocol.Http.Client.RequestRunner.Configuration;
using Sellerix.Protocol.Http.Client.RequestRunner.Diagnostics;
using Sellerix.Protocol.Http.Client.RequestRunner.ListenerBuilder.Contexts;
using Sellerix.Protocol.Http.Client.RequestRunner.Reachability;
using Sellerix.Protocol.Http.Client.RequestRunner.Runner;
using Sellerix.Protocol.Http.Client.RequestRunner.Transport;

namespace Sellerix.Protocol.Http.Client.RequestRunner.ListenerBuilder
{
    public class NetworkListenerBuilder
    {
        private readonly NetworkingConfiguration _configuration;
        /// <summary>
        /// Insertion order: the last decorator added is built last and receives all earlier ones as
        /// its base.
        /// </summary>
        private readonly List<Func<TransportLayerCreationContext, IHttpTransportLayer>> _transportDecorators = new();
        private readonly List<Func<ReachibilityCreationContext, IReachability>> _reachabilityDecorators = new();
        private readonly List<Func<DiagnosticsCreationContext, IDiagnostics>> _diagnostics = new();
        /// <summary>
        /// Required, like _runner: Build calls both without a null check.
        /// </summary>
        private Func<TransportLayerCreationContext, IHttpTransportLayer> _transport;
        private Func<RunnerCreationContext, IRequestRunnerLayer> _runner;
        /// <summary>
        /// Optional; when unset, the reachability decorators start from a null base.
        /// </summary>
        private Func<ReachibilityCreationContext, IReachability> _reachability;

        public NetworkListenerBuilder(NetworkingConfiguration configuration)
        {
            _configuration = configuration;
        }

        public NetworkListenerBuilder WithTransport(Func<TransportLayerCreationContext, IHttpTransportLayer> factory)
        {
            _transport = factory;
            return this;
        }

        public NetworkListenerBuilder AddTransportDecorator(Func<TransportLayerCreationContext, IHttpTransportLayer> decorator)
        {
            _transportDecorators.Add(decorator);
            return this;
        }

        public NetworkListenerBuilder WithRunner(Func<RunnerCreationContext, IRequestRunnerLayer> factory)
        {
            _runner = factory;
            return this;
        }

        public NetworkListenerBuilder WithReachibility(Func<ReachibilityCreationContext, IReachability> factory)
        {
            _reachability = factory;
            return this;
        }

        public NetworkListenerBuilder AddReachibilityDecorator(Func<ReachibilityCreationContext, IReachability> decorator)
        {
            _reachabilityDecorators.Add(decorator);
            return this;
        }

        public NetworkListenerBuilder AddDiagnostic(Func<DiagnosticsCreationContext, IDiagnostics> factory)
        {
            _diagnostics.Add(factory);
            return this;
        }

        /// <summary>
        /// Every call runs all factories again and gives a new, independent stack that shares only
        /// the configuration object.
        /// </summary>
        public NetworkListener Build(CancellationToken? globalCancelationToken = null)
        {
            var transport = _transport(new TransportLayerCreationContext {Configuration = _configuration});
            foreach (var decorator in _transportDecorators)
            {
                transport = decorator(new TransportLayerCreationContext {Configuration = _configuration, BaseTransportLayer = transport});
            }
            // The runner only ever sees the fully decorated transport.
            var runner = _runner(new RunnerCreationContext
            {
                Configuration = _configuration, TransportLayer = transport, GlobalCancelationToken = globalCancelationToken
            });

            // Null when no factory is set; ExceptionSimulatedReachability treats a null base as
            // reachable.
            var reachability = _reachability?.Invoke(new ReachibilityCreationContext {Configuration = _configuration});
            foreach (var decorator in _reachabilityDecorators)
            {
                reachability = decorator(new ReachibilityCreationContext {Configuration = _configuration, BaseReachability = reachability});
            }

            // ToList runs each diagnostics factory exactly once here, not again on each later
            // enumeration.
            var diagnostics = _diagnostics.Select(factory => factory(new DiagnosticsCreationContext {Configuration = _configuration})).ToList();
            return new NetworkListener(runner, reachability, diagnostics);
        }
    }
}
