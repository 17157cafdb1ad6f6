/*
 * Sends through UnityWebRequest and turns its completion event into an awaitable task. As in
 * HttpClientTransportLayer, GET data goes into an r query parameter and POST data into an
 * octet-stream body, though without that layer's connection cap or URL check. A cancelled token
 * aborts the request and then throws, and any non-success result becomes an HttpRequestException
 * with Unity's error text.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sellerix.Protocol.Http.Client.RequestRunner.Models;
using Sellerix.Protocol.Http.Client.RequestRunner.Transport;
using Sellerix.Protocol.Http.Enums;
using Sellerix.Protocol.Http.Operations;
using UnityEngine.Networking;

namespace Sellerix.Protocol.Http.Client.Transport
{
    public class UnityTransportLayer : IHttpTransportLayer
    {
        public async Task<ResponseData> Send(IBaseHttpOperation operation, RequestData request, CancellationToken cancellationToken = default)
        {
            var url = request.Url;
            // Same encoding as HttpClientTransportLayer, so the server sees identical URLs from
            // either transport.
            if (operation.HttpMethod == HttpMethodType.Get && request.DataBytes is {Length: > 0})
            {
                url += $"?r={Uri.EscapeDataString(Convert.ToBase64String(request.DataBytes))}";
            }

            using var webRequest = operation.HttpMethod switch
            {
                HttpMethodType.Get => new UnityWebRequest(url, "GET", new DownloadHandlerBuffer(), null),
                HttpMethodType.Post => new UnityWebRequest(url, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(request.DataBytes)),
                HttpMethodType.Full => throw new NotImplementedException(),
                HttpMethodType.None => throw new NotImplementedException(),
                _ => throw new ArgumentOutOfRangeException()
            };
            // Only POST has a body, so only POST gets a content type.
            if (operation.HttpMethod == HttpMethodType.Post)
            {
                webRequest.SetRequestHeader("Content-Type", "application/octet-stream");
            }
            foreach (var header in request.Headers)
            {
                webRequest.SetRequestHeader(header.Key, header.Value);
            }

            var completion = new TaskCompletionSource<bool>();
            // TrySetResult keeps a repeated completion signal from throwing.
            webRequest.SendWebRequest().completed += _ => completion.TrySetResult(true);
            // The registration is disposed once the send completes, so a later cancellation no
            // longer aborts it.
            using (cancellationToken.Register(webRequest.Abort))
            {
                await completion.Task;
            }
            // Checked before the result, so a cancelled send surfaces as
            // OperationCanceledException, which the runner needs to tell a timeout apart.
            cancellationToken.ThrowIfCancellationRequested();

            var result = ToResult(webRequest.result);
            if (result != UnityWebRequestResult.Success)
            {
                throw new HttpRequestException($"UnityWebRequest {result}: {webRequest.error}");
            }
            return new ResponseData(webRequest.downloadHandler.data, webRequest.GetResponseHeaders(), (HttpStatusCode) webRequest.responseCode);
        }

        /// <summary>
        /// Any value without a case, such as InProgress, becomes UnknownError.
        /// </summary>
        private static UnityWebRequestResult ToResult(UnityWebRequest.Result result) => result switch
        {
            UnityWebRequest.Result.Success => UnityWebRequestResult.Success,
            UnityWebRequest.Result.ConnectionError => UnityWebRequestResult.ConnectionError,
            UnityWebRequest.Result.ProtocolError => UnityWebRequestResult.ProtocolError,
            UnityWebRequest.Result.DataProcessingError => UnityWebRequestResult.DataProcessingError,
            _ => UnityWebRequestResult.UnknownError
        };
    }
}
