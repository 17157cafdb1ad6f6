/*
 * Reports whether the network is usable. NRReachability reads Unity's internet reachability on
 * every get and logs only when the answer differs from the last read.
 * ExceptionSimulatedReachability says false while a simulated exception is set and otherwise asks
 * its base.
 */
using Sellerix.Logger;
using Sellerix.Protocol.Http.Client.Diagnostics;
using UnityEngine;

namespace Sellerix.Protocol.Http.Client.RequestRunner.Reachability
{
    public interface IReachability
    {
        bool IsReachable { get; }
    }

    public class NRReachability : IReachability
    {
        private readonly Logger<NRReachability> _logger;
        /// <summary>
        /// Null until the first read, so the first get always logs.
        /// </summary>
        private bool? _lastReachable;

        public NRReachability(Logger<NRReachability> logger)
        {
            _logger = logger;
        }

        public bool IsReachable
        {
            get
            {
                var reachable = Application.internetReachability != NetworkReachability.NotReachable;
                if (reachable != _lastReachable)
                {
                    _lastReachable = reachable;
                    _logger.Info($"Internet reachable: {reachable} ({Application.internetReachability})");
                }
                return reachable;
            }
        }
    }

    public class ExceptionSimulatedReachability : IReachability
    {
        private readonly IReachability _base;
        private readonly RunnerExceptionSimulation _simulation;

        public ExceptionSimulatedReachability(IReachability baseReachability, RunnerExceptionSimulation simulation)
        {
            _base = baseReachability;
            _simulation = simulation;
        }

        /// <summary>
        /// A null base counts as reachable, so this works without a base reachability factory; the
        /// base is not read while an exception is set.
        /// </summary>
        public bool IsReachable => _simulation.Exception == null && (_base?.IsReachable ?? true);
    }
}
