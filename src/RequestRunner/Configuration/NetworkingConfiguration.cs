/*
 * Settings the builder hands to every creation context; HttpClientFactory turns ContentEncoding
 * into automatic decompression, MaxConnections into the per-server connection limit, and IgnoreTLS
 * into accepting any server certificate.
 */
using System.Net;

namespace Sellerix.Protocol.Http.Client.RequestRunner.Configuration
{
    public class NetworkingConfiguration
    {
        public string ServerUrl { get; set; }
        public string AppId { get; set; }
        public string AppVersion { get; set; }
        public string AppKey { get; set; }
        public DecompressionMethods ContentEncoding { get; set; }
        public string ContentType { get; set; }
        public int DefaultTimeout { get; set; }
        public int DefaultRetryCount { get; set; }
        public string Environment { get; set; }
        public int MaxConnections { get; set; }
        public bool IgnoreTLS { get; set; }
    }
}
