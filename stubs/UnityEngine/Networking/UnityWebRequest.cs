// Stand-in for UnityEngine.Networking: the members UnityTransportLayer calls, sending for real
// through HttpClient.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandlerBuffer
    {
        public byte[] data { get; internal set; }
    }

    public class UploadHandlerRaw
    {
        internal readonly byte[] _data;

        public UploadHandlerRaw(byte[] data)
        {
            _data = data;
        }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress, Success, ConnectionError, ProtocolError, DataProcessingError
        }

        private static readonly HttpClient Client = new HttpClient();
        private readonly CancellationTokenSource _abort = new CancellationTokenSource();
        private readonly Dictionary<string, string> _requestHeaders = new Dictionary<string, string>();
        private readonly string _url;
        private readonly string _method;
        private readonly UploadHandlerRaw _uploadHandler;
        private Dictionary<string, string> _responseHeaders;

        public UnityWebRequest(string url, string method, DownloadHandlerBuffer downloadHandler, UploadHandlerRaw uploadHandler)
        {
            _url = url;
            _method = method;
            this.downloadHandler = downloadHandler;
            _uploadHandler = uploadHandler;
        }

        public DownloadHandlerBuffer downloadHandler { get; }
        public Result result { get; private set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }

        public void SetRequestHeader(string name, string value) => _requestHeaders[name] = value;

        public Dictionary<string, string> GetResponseHeaders() => _responseHeaders;

        /// <summary>
        /// Each call here starts another send, unlike Unity, which allows one send per request and
        /// throws InvalidOperationException on a second call.
        /// </summary>
        public AsyncOperation SendWebRequest() => new AsyncOperation {_task = Task.Run(Send)};

        private async Task Send()
        {
            try
            {
                using var message = new HttpRequestMessage(new HttpMethod(_method), _url);
                if (_uploadHandler != null)
                {
                    message.Content = new ByteArrayContent(_uploadHandler._data);
                }
                foreach (var header in _requestHeaders)
                {
                    if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                    {
                        message.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }

                using var response = await Client.SendAsync(message, _abort.Token);
                responseCode = (long) response.StatusCode;
                _responseHeaders = response.Headers.Concat(response.Content.Headers)
                    .ToDictionary(h => h.Key, h => string.Join(", ", h.Value));
                downloadHandler.data = await response.Content.ReadAsByteArrayAsync(_abort.Token);
                // Any status outside 200–299 is ProtocolError here, while Unity reports
                // ProtocolError for codes from 400 up.
                result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                error = response.IsSuccessStatusCode ? null : $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
            }
            catch (Exception exception)
            {
                result = Result.ConnectionError;
                error = exception.Message;
            }
        }

        public void Abort() => _abort.Cancel();

        public void Dispose() => _abort.Dispose();
    }
}
