/*
 * Sends with one HttpClient whose base address resolves relative URLs. A GET body travels in the
 * query and a POST body as octet-stream content, and request headers are added without validation.
 * A semaphore caps concurrent sends at maxConnections, and any non-2xx status becomes an
 * HttpRequestException, so callers only receive successful responses.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Sellerix.Protocol.Http.Client.RequestRunner.Models;
using Sellerix.Protocol.Http.Enums;
using Sellerix.Protocol.Http.Operations;

namespace Sellerix.Protocol.Http.Client.RequestRunner.Transport
{
    public class HttpClientTransportLayer : IHttpTransportLayer
    {
        private readonly HttpClient _client;
        private readonly SemaphoreSlim _connections;
        private readonly bool _doAdditionalUrlChecks;

        public HttpClientTransportLayer(Func<HttpClient> httpClientFactory, string baseUrl, int maxConnections, bool doAdditionalUrlChecks)
        {
            // Built once and reused; BaseAddress has to be set before the first send, because
            // HttpClient rejects changes after that.
            _client = httpClientFactory();
            _client.BaseAddress = new Uri(baseUrl);
            // Zero makes every send wait until it is cancelled; a negative count throws.
            _connections = new SemaphoreSlim(maxConnections);
            _doAdditionalUrlChecks = doAdditionalUrlChecks;
        }

        public async Task<ResponseData> Send(IBaseHttpOperation operation, RequestData request, CancellationToken cancellationToken = default)
        {
            var url = request.Url;
            if (operation.HttpMethod == HttpMethodType.Get && request.DataBytes is {Length: > 0})
            {
                // For example, body "ping" becomes base64 "cGluZw==", escaped to "cGluZw%3D%3D",
                // giving hello?r=cGluZw%3D%3D; a URL that already has a query gets a second '?'.
                url += $"?r={Uri.EscapeDataString(Convert.ToBase64String(request.DataBytes))}";
            }
            // RelativeOrAbsolute lets relative paths such as "hello?r=..." pass.
            if (_doAdditionalUrlChecks && !Uri.IsWellFormedUriString(url, UriKind.RelativeOrAbsolute))
            {
                throw new ArgumentException($"Malformed URL: {url}", nameof(request));
            }

            // Full and None throw before a semaphore slot is taken; a POST with null DataBytes
            // throws from ByteArrayContent.
            using var message = operation.HttpMethod switch
            {
                HttpMethodType.Get => new HttpRequestMessage(HttpMethod.Get, url),
                HttpMethodType.Post => new HttpRequestMessage(HttpMethod.Post, url)
                {
                    Content = new ByteArrayContent(request.DataBytes)
                    {
                        Headers = {ContentType = new MediaTypeHeaderValue("application/octet-stream")}
                    }
                },
                HttpMethodType.Full => throw new NotImplementedException(),
                HttpMethodType.None => throw new NotImplementedException(),
                _ => throw new ArgumentOutOfRangeException()
            };
            foreach (var header in request.Headers)
            {
                // Content headers such as Content-Type are refused by the request collection and
                // dropped, since the result is ignored.
                message.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }

            await _connections.WaitAsync(cancellationToken);
            try
            {
                using var response = await _client.SendAsync(message, cancellationToken);
                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpRequestException($"HTTP response status: {(int) response.StatusCode}");
                }

                var headers = response.Headers.Concat(response.Content.Headers)
                    .ToDictionary(kv => kv.Key, kv => string.Join(", ", kv.Value));
                return new ResponseData(await response.Content.ReadAsByteArrayAsync(cancellationToken), headers, response.StatusCode);
            }
            finally
            {
                _connections.Release();
            }
        }
    }
}
