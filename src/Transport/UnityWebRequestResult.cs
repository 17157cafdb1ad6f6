/*
 * Lists request outcome categories; Success is value zero, so it is the default.
 */
namespace Sellerix.Protocol.Http.Client.Transport
{
    public enum UnityWebRequestResult
    {
        Success,
        UnknownError,
        ConnectionError,
        ProtocolError,
        DataProcessingError

    }
}
