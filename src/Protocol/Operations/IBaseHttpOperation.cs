/*
 * An operation to send; transports branch on HttpMethod, and diagnostics print its runtime type
 * name.
 */
using Sellerix.Protocol.Http.Enums;

namespace Sellerix.Protocol.Http.Operations
{
    public interface IBaseHttpOperation
    {
        HttpMethodType HttpMethod { get; }
    }
}
