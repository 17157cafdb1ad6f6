/*
 * Shared failure switch: while Exception is set, both simulated layers fail or report unreachable.
 */
using System;

namespace Sellerix.Protocol.Http.Client.Diagnostics
{
    public class RunnerExceptionSimulation
    {
        public static readonly RunnerExceptionSimulation Instance = new RunnerExceptionSimulation();

        public Exception Exception { get; set; }
    }
}
