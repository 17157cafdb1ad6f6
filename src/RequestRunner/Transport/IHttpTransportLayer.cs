/*
 * Lowest layer: sends one request and returns the response or throws; the decorators and the
 * runner wrap it.
 */
using System.Threading;
using System.Threading.Tasks;
using Sellerix.Protocol.Http.Client.RequestRunner.Models;
using Sellerix.Protocol.Http.Operations;

namespace Sellerix.Protocol.Http.Client.RequestRunner.Transport
{
    public interface IHttpTransportLayer
    {
        Task<ResponseData> Send(IBaseHttpOperation operation, RequestData request, CancellationToken cancellationToken = default);
    }
}
