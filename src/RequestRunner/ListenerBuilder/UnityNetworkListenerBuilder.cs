/*
 * Builds a NetworkListenerBuilder from a Unity-side NetworkingConfig and turns its enum settings
 * into factory callbacks for the transport, runner, reachability and diagnostics. FromConfig
 * copies plain values into a NetworkingConfiguration, and the chained extension methods then
 * register lambdas that capture each enum. The Create helpers run only when the builder invokes
 * those lambdas with a creation context. The runner factory takes its transport and timeout from
 * that context. An enum value with no matching case throws ArgumentOutOfRangeException when its
 * factory runs, not when it is registered.
 */
using Sellerix.Protocol.Http.Client.RequestRunner.Configuration;
using Sellerix.Protocol.Http.Client.RequestRunner.Config;
using Sellerix.Protocol.Http.Client.RequestRunner.ListenerBuilder.Contexts;
using Sellerix.Protocol.Http.Client.RequestRunner.Diagnostics;
using Sellerix.Protocol.Http.Client.RequestRunner.Transport;
using Sellerix.Protocol.Http.Client.RequestRunner.Reachability;
using Sellerix.Protocol.Http.Client.RequestRunner.Runner;
using UnityEngine;
using Sellerix.Runtime;
using System;

namespace Sellerix.Protocol.Http.Client.RequestRunner.ListenerBuilder {
    public static class UnityNetworkListenerBuilder {
        /// <summary>
        /// Reads NetworkingConfig.Current at the moment of the call, so later changes to the
        /// current config do not reach a builder that already exists.
        /// </summary>
        public static NetworkListenerBuilder FromCurrentConfig() => FromConfig(NetworkingConfig.Current);
        public static NetworkListenerBuilder FromConfig(NetworkingConfig unityConfig) {
            // MaxConnections is fixed at 64 and IgnoreTLS at false whatever the Unity config
            // holds. DefaultTimeout is cast to int, so any fractional part is dropped.
            return new NetworkListenerBuilder(new NetworkingConfiguration {
                ServerUrl = unityConfig.ServerUrl,
                AppId = unityConfig.AppId,
                AppVersion = unityConfig.AppVersion,
                AppKey = unityConfig.AppKey,
                ContentEncoding = unityConfig.ContentEncoding,
                ContentType = unityConfig.ContentType,
                DefaultTimeout = (int) unityConfig.DefaultTimeout,
                DefaultRetryCount = unityConfig.DefaultRetryCount,
                Environment = unityConfig.Environment,
                MaxConnections = 64,
                IgnoreTLS = false
            })
                .WithTransport(unityConfig.Transport)
                .WithRunner(unityConfig.Runner)
                .WithReachability(unityConfig.Reachability)
                .AddDiagnostic(unityConfig.Diagnostics);
        }
    }

    public static class UnityNetworkListenerBuilderExtension
    {
        public static T WithTransport<T>(this T builder, NetworkingConfig.TransportType transportType) where T : NetworkListenerBuilder
        {
            // transportType is captured in the lambda, so the choice of transport is made only
            // when the builder asks for one.
            builder.WithTransport(ctx => CreateTransport(ctx, transportType));
            return builder;
        }

        public static T WithRunner<T>(this T builder, NetworkingConfig.RunnerType runnerType) where T : NetworkListenerBuilder
        {
            // The timeout comes from context.Configuration, which is the copied int value, not the
            // Unity config.
            builder.WithRunner(
                context => CreateRunner(runnerType, context.TransportLayer, context.Configuration.DefaultTimeout,
                    context.GlobalCancelationToken)
            );

            return builder;
        }

        private static IRequestRunnerLayer CreateRunner(NetworkingConfig.RunnerType runnerType, IHttpTransportLayer transport,
            int configsDefaultTimeout, System.Threading.CancellationToken? globalCancelationToken) {
            // Each call makes a new CancellationTokenSource that cancels when Application.quitting
            // fires. When a global token is given, the returned token is linked and cancels on
            // either quitting or the global token.
            System.Threading.CancellationToken GetCancelationToken() {
                var source = new System.Threading.CancellationTokenSource();
                Application.quitting += source.Cancel;
                if (globalCancelationToken != null) {
                    return System.Threading.CancellationTokenSource.CreateLinkedTokenSource(source.Token,
                        globalCancelationToken.Value).Token;
                }

                return source.Token;
            }

            switch (runnerType) {
                case NetworkingConfig.RunnerType.CoroutineRunner:
                    // CoroutineRunner only logs a warning and then falls through to the TaskRunner
                    // case below.
                    Debug.LogWarning("CoroutineRunner is not supported anymore. Using TaskRunner");

                    goto case NetworkingConfig.RunnerType.TaskRunner;
                case NetworkingConfig.RunnerType.TaskRunner:
                    // GetCancelationToken runs only on this path, so each runner created gets its
                    // own quit-linked token.
                    return new TaskRequestRunner(transport, configsDefaultTimeout , GetCancelationToken());
                case NetworkingConfig.RunnerType.MockRunner:
                    // A mock runner is not built from the enum and has to be supplied some other
                    // way, so choosing it here throws.
                    throw new ArgumentException("Mock runner should be configured");
                default:
                    throw new ArgumentOutOfRangeException("runnerType");
            }
        }
        
        public static T AddDiagnostic<T>(this T builder, NetworkingConfig.DiagnosticsType diagnosticsType) where T : NetworkListenerBuilder
        {
            
            // The diagnostics type is captured, and CreateDiagnostics runs only when the builder
            // invokes this factory.
            builder.AddDiagnostic(
                ctx => CreateDiagnostics(ctx, diagnosticsType)
            );

            return builder;
        }

        static IDiagnostics CreateDiagnostics(DiagnosticsCreationContext ctx, NetworkingConfig.DiagnosticsType diagnasticType) {
            switch (diagnasticType) {
                case NetworkingConfig.DiagnosticsType.Log:
                    return new Sellerix.Protocol.Http.Client.Diagnostics.UnityLogDiagnostics();

                case NetworkingConfig.DiagnosticsType.SellerixLog:
                    // The logger is created from the creation context and typed to
                    // SellerixLogDiagnostics.
                    return new SellerixLogDiagnostics( ctx.CreateLogger<SellerixLogDiagnostics>() );
                
                // Custom and None both get the shared EmptyDiagnostics.Instance instead of a new
                // object.
                case NetworkingConfig.DiagnosticsType.Custom:
                case NetworkingConfig.DiagnosticsType.None:
                    return EmptyDiagnostics.Instance;
             
                default: 
                    throw new ArgumentOutOfRangeException("diagnasticType");
            }
        }

        static IHttpTransportLayer CreateTransport(TransportLayerCreationContext creationContext, NetworkingConfig.TransportType transportType)
        {
            
            switch (transportType) 
            {
                case NetworkingConfig.TransportType.UnityTransport:
                    return new Sellerix.Protocol.Http.Client.Transport.UnityTransportLayer();
                
                case NetworkingConfig.TransportType.HttpClientTransport:
                    // On WebGL this case logs a warning and jumps to UnityTransport. On every
                    // other platform it builds an HttpClientTransportLayer from the context's
                    // HttpClientFactory and the configured ServerUrl, with 64 connections.
                    if (!RuntimeHelpers.IsWebGL) {
                        return new HttpClientTransportLayer(
                            httpClientFactory : creationContext.HttpClientFactory,
                            baseUrl : creationContext.Configuration.ServerUrl,
                            maxConnections : 64,
                            doAdditionalUrlChecks : false);
                    }
                    Debug.LogWarning("HttpClientTransport is not supported in WebGL. Switching to UnityTransport");
                    goto case NetworkingConfig.TransportType.UnityTransport;
                
                // BestHTTP2 gets a new Http2TransportLayer, which takes nothing from the context.
                case NetworkingConfig.TransportType.BestHTTP2:
                    return new Http2TransportLayer();
                
                default:
                    throw new System.ArgumentOutOfRangeException("transportType");
            }
        }

        public static T WithReachability<T>(this T builder, NetworkingConfig.ReachabilityType reachabilityType) where T : NetworkListenerBuilder
        {
            // The builder method is spelled WithReachibility. This extension keeps the correctly
            // spelled name and forwards to it.
            builder.WithReachibility(c => CreateReachability(c, reachabilityType));
            return builder;
        }

        static IReachability  CreateReachability(ReachibilityCreationContext creationContext, NetworkingConfig.ReachabilityType reachabilityType) {
            switch (reachabilityType) {
                case NetworkingConfig.ReachabilityType.NRR:
                    // NRR gives an NRReachability only on Android or iPhone players. On any other
                    // platform it returns null, the same as None and Custom.
                    if ((Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
                    ) {
                        return new NRReachability(creationContext.CreateLogger<NRReachability>());
                    }

                    return null;

                case NetworkingConfig.ReachabilityType.None:
                case NetworkingConfig.ReachabilityType.Custom:
                    return null;

                default:
                    throw new System.ArgumentOutOfRangeException("reachabilityType");
            }
        }
    }
}
