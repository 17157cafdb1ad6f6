/*
 * Reports each finished send to the Unity console: successes as an info line with operation type
 * name, URL and numeric status, failures as an error line with the full exception text.
 */
using System;
using Sellerix.Protocol.Http.Client.RequestRunner.Diagnostics;
using Sellerix.Protocol.Http.Client.RequestRunner.Models;
using Sellerix.Protocol.Http.Operations;
using UnityEngine;

namespace Sellerix.Protocol.Http.Client.Diagnostics
{
    public class UnityLogDiagnostics : IDiagnostics
    {
        public void OnResponse(IBaseHttpOperation operation, RequestData request, ResponseData response)
            => Debug.Log($"{operation.GetType().Name} {request.Url}: {(int) response.StatusCode}");

        public void OnError(IBaseHttpOperation operation, RequestData request, Exception exception)
            => Debug.LogError($"{operation.GetType().Name} {request.Url} failed: {exception}");
    }
}
