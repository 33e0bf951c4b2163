using Microsoft.Exchange.WebServices.Data;

namespace NXExchangeShared.ExchangeService
{
    /// <summary>
    /// Extends the EWS DLL interface ITraceListener
    /// </summary>
    class TraceListener : ITraceListener
    {
        /// <summary>
        /// Routes EWS trace output into the application log at info level.
        /// </summary>
        public void Trace(string traceType, string traceMessage)
        {
            SharedCS.NXLogger.LogInfo(string.Format("Trace type: {0}, Msg: {1}", traceType, traceMessage));
        }
    }
}
