/*
 * Request verbs; the HttpClient and Unity transports throw on Full and None.
 */
namespace Sellerix.Protocol.Http.Enums
{
    public enum HttpMethodType
    {
        None, Get, Post, Full
    }
}
