/*
 * Collects per-operation delays keyed by the operation's Type, where setting the same type again
 * overwrites the earlier delay, and SetDelay returns the builder for chaining.
 */
using System;
using System.Collections.Generic;
using Sellerix.Protocol.Http.Operations;

namespace Sellerix.Protocol.Http.Client.RequestRunner.ListenerBuilder
{
    public class NetworkSimulatorSettingsBuilder
    {
        internal Dictionary<Type, TimeSpan> _delays = new Dictionary<Type, TimeSpan>(); 
        public NetworkSimulatorSettingsBuilder SetDelay<T>(TimeSpan delay)   where T : IBaseHttpOperation
        {
            _delays[typeof(T)] = delay;
            return this;
        }
    }
}
