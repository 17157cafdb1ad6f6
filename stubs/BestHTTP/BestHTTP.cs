// Stand-in for the Best HTTP/2 asset: the members Http2TransportLayer calls, sending for real
// through HttpClient.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP
{
    public enum HTTPMethods
    {
        Get, Post
    }

    public class HTTPRequest : IDisposable
    {
        private static readonly HttpClient Client = new HttpClient();
        private readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();
        private readonly Uri _uri;
        private readonly HTTPMethods _method;

        public HTTPRequest(Uri uri, HTTPMethods method)
        {
            _uri = uri;
            _method = method;
        }

        public byte[] RawData { get; set; }

        public void AddHeader(string name, string value) => _headers.Add(new KeyValuePair<string, string>(name, value));

        public async Task<HTTPResponse> GetHTTPResponseAsync(CancellationToken cancellationToken)
        {
            using var message = new HttpRequestMessage(_method == HTTPMethods.Post ? HttpMethod.Post : HttpMethod.Get, _uri);
            if (RawData != null)
            {
                message.Content = new ByteArrayContent(RawData);
            }
            foreach (var header in _headers)
            {
                if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                {
                    message.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }

            var response = await Client.SendAsync(message, cancellationToken);
            return new HTTPResponse(response, await response.Content.ReadAsByteArrayAsync(cancellationToken));
        }

        public void Dispose()
        {
        }
    }

    public class HTTPResponse : IDisposable
    {
        private readonly HttpResponseMessage _message;

        internal HTTPResponse(HttpResponseMessage message, byte[] data)
        {
            _message = message;
            Data = data;
            Headers = message.Headers.Concat(message.Content.Headers).ToDictionary(h => h.Key, h => h.Value.ToList());
        }

        public int StatusCode => (int) _message.StatusCode;
        public bool IsSuccess => _message.IsSuccessStatusCode;
        public Dictionary<string, List<string>> Headers { get; }
        public byte[] Data { get; }

        public void Dispose() => _message.Dispose();
    }
}
