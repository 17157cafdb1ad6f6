/*
 * Sends protocol operations over HTTP/2 through BestHTTP, choosing GET or POST from the
 * operation's method type. GET carries the payload base64-encoded in an escaped "r" query
 * parameter, and POST sends the raw bytes as an octet-stream body. Both paths copy the caller's
 * headers, await the response, and turn a non-success status into an HttpRequestException. A
 * successful response becomes a ResponseData with joined header values, and the request and
 * response are disposed afterward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using BestHTTP;
using Sellerix.Logger;
using Sellerix.Protocol.Http.Client.RequestRunner.Models;
using Sellerix.Protocol.Http.Enums;
using Sellerix.Protocol.Http.Operations;
using HttpMethod = Sellerix.Protocol.Http.Enums.HttpMethodType;

namespace Sellerix.Protocol.Http.Client.RequestRunner.Transport
{
    public class Http2TransportLayer : IHttpTransportLayer
    {
        public Task<ResponseData> Send(IBaseHttpOperation operation, RequestData request, CancellationToken cancellationToken = default)
            => SendInner(operation, request, cancellationToken);

        public Task<ResponseData> SendInner(IBaseHttpOperation operation, RequestData request, CancellationToken cancellationToken)
        {
            // Only Get and Post build a request; Full, None and any other value throw before
            // anything is sent.
            return operation.HttpMethod switch
            {
                HttpMethod.Get => Get(request, cancellationToken),
                HttpMethod.Post => Post(request, cancellationToken),
                HttpMethod.Full => throw new NotImplementedException(),
                HttpMethod.None => throw new NotImplementedException(),
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        private Task<ResponseData> Get(RequestData request, CancellationToken cancellationToken)
        {
            var url = request.Url;
            // The property pattern skips both null and empty payloads, leaving the URL unchanged;
            // bytes {1,2,3} encode to "AQID" and give url + "?r=AQID".
            if (request.DataBytes is {Length: > 0})
            {
                url += $"?r={Uri.EscapeDataString(Convert.ToBase64String(request.DataBytes))}";
            }

            var http2Request = new HTTPRequest(new Uri(url), HTTPMethods.Get);
            SetHeaders(http2Request, request.Headers);
            return SendInner(http2Request, cancellationToken);
        }

        private Task<ResponseData> Post(RequestData request, CancellationToken cancellationToken)
        {
            // The bytes go out as the body without copying or encoding, and a null payload is
            // passed through as it stands.
            var http2Request = new HTTPRequest(new Uri(request.Url), HTTPMethods.Post) {RawData = request.DataBytes};
            http2Request.AddHeader("Content-Type", "application/octet-stream");
            SetHeaders(http2Request, request.Headers);
            return SendInner(http2Request, cancellationToken);
        }

        private async Task<ResponseData> SendInner(HTTPRequest httpRequest, CancellationToken cancellationToken)
        {
            var httpResponse = await httpRequest.GetHTTPResponseAsync(cancellationToken);
            return PrepareHttpResponse(httpResponse);

            ResponseData PrepareHttpResponse(HTTPResponse response)
            {
                try
                {
                    var status = response.StatusCode;
                    if (!response.IsSuccess)
                    {
                        Dispose();
                        throw new HttpRequestException($"HTTP/2 response status: {status}");
                    }

                    // Headers with several values are flattened into one string, so ["a","b"]
                    // becomes "a, b".
                    var headers = response.Headers.ToDictionary(kv => kv.Key, kv => string.Join(", ", kv.Value));
                    return new ResponseData(response.Data, headers, (System.Net.HttpStatusCode) response.StatusCode);
                }
                finally
                {
                    // Runs on the success path and when an exception leaves the try block, so
                    // every outcome releases both objects.
                    Dispose();
                }
            }

            void Dispose()
            {
                httpRequest.Dispose();
                httpResponse.Dispose();
            }
        }

        private static void SetHeaders(HTTPRequest request, Dictionary<string, string> headers)
        {
            // A header the library rejects is logged and skipped, so the remaining headers are
            // still added and the request is still sent.
            foreach (var header in headers)
            {
                try
                {
                    request.AddHeader(header.Key, header.Value);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }
    }
}
