/*
 * Registers decorators on a NetworkListenerBuilder that wrap the base transport and base
 * reachability in exception-simulating layers, all sharing RunnerExceptionSimulation.Instance.
 * WithExeptionSimulation passes an empty delay table. WithNetworkSimulation first runs the
 * caller's action on a settings builder and then passes that builder's per-operation delay table.
 * Both methods return the same builder for chaining.
 */
using System;
using System.Collections.Generic;
using Sellerix.Protocol.Http.Client.Diagnostics;
using Sellerix.Protocol.Http.Client.RequestRunner.ListenerBuilder.Contexts;
using Sellerix.Protocol.Http.Client.RequestRunner.Reachability;
using Sellerix.Protocol.Http.Client.RequestRunner.Transport;

namespace Sellerix.Protocol.Http.Client.RequestRunner.ListenerBuilder
{
    public static class ExeptionSimulationNetworkListenerBuilderExtension
    {
        public static T WithExeptionSimulation<T>(this T builder) where T : NetworkListenerBuilder
        {
            builder.AddTransportDecorator(c => new ExeptionSimulatedTransportLayer(c.BaseTransportLayer, RunnerExceptionSimulation.Instance, new Dictionary<Type, TimeSpan>()));
            builder.AddReachibilityDecorator(c => new ExceptionSimulatedReachability(c.BaseReachability, RunnerExceptionSimulation.Instance));
            return builder;
        }

        public static T WithNetworkSimulation<T>(this T builder, Action<NetworkSimulatorSettingsBuilder> buildAction)
            where T : NetworkListenerBuilder
        {
            NetworkSimulatorSettingsBuilder simulatorBuilder = new NetworkSimulatorSettingsBuilder();
            // The action runs here, once, before any decorator is registered. The lambda below
            // reads simulatorBuilder._delays only when the decorator factory is invoked.
            buildAction(simulatorBuilder);
            builder.AddTransportDecorator(c => new ExeptionSimulatedTransportLayer(c.BaseTransportLayer, RunnerExceptionSimulation.Instance, simulatorBuilder._delays));
            builder.AddReachibilityDecorator(c => new ExceptionSimulatedReachability(c.BaseReachability, RunnerExceptionSimulation.Instance));
            
            return builder;
        }
    }
}
