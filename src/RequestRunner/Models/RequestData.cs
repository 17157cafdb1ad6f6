/*
 * Carriers passed between layers. RequestData keeps the URL, body bytes and headers as given, by
 * reference; transports put a GET body into the query and send a POST body as content.
 * ResponseData carries the body, headers with joined values, and the status.
 */
using System.Collections.Generic;
using System.Net;

namespace Sellerix.Protocol.Http.Client.RequestRunner.Models
{
    public class RequestData
    {
        public RequestData(string url, byte[] dataBytes, Dictionary<string, string> headers)
        {
            Url = url;
            DataBytes = dataBytes;
            Headers = headers;
        }

        public string Url { get; }
        public byte[] DataBytes { get; }
        public Dictionary<string, string> Headers { get; }
    }

    public class ResponseData
    {
        public ResponseData(byte[] data, Dictionary<string, string> headers, HttpStatusCode statusCode)
        {
            Data = data;
            Headers = headers;
            StatusCode = statusCode;
        }

        public byte[] Data { get; }
        public Dictionary<string, string> Headers { get; }
        public HttpStatusCode StatusCode { get; }
    }
}
