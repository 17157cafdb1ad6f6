/*
 * Read-only contract for a request runner's settings: server URL, environment, app id, version and
 * key, content type, and transport, runner, reachability and diagnostics modes from
 * NetworkingConfig, plus a default timeout and retry count.
 */
using System.Net;
using static Sellerix.Protocol.Http.Client.RequestRunner.Config.NetworkingConfig;

namespace Sellerix.Protocol.Http.Client.RequestRunner.Editor
{
    public interface IFullRequestRunnerConfiguraion
    {
        string ServerUrl { get; }
        string Enviroment { get; }
        string AppId { get; }
        string AppVersion { get; }
        string AppKey { get; }
        /// <summary>
        /// DecompressionMethods is a flags enum, so several decompression methods can be combined
        /// in one value.
        /// </summary>
        DecompressionMethods Encoding { get; }
        string ContentType { get; }
        TransportType Transport { get; }
        RunnerType Runner { get; }
        ReachabilityType Reachability { get; }
        DiagnosticsType Diagnostics { get; }
        long DefaultTimeout { get; }
        int DefaultRetryCount { get; }
    }
}
