using System;

namespace Sellerix.Protocol.Http.Client.Diagnostics
{
    public class RunnerExceptionSimulation
    {
        public static readonly RunnerExceptionSimulation Instance = new RunnerExceptionSimulation();

        /// <summary>
        /// While set, every simulated send throws it and reachability is false; null means none.
        /// </summary>
        public Exception Exception { get; set; }
    }
}
