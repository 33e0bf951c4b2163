/*
 * Marker exception thrown after a stop request; SvcThreadWorker.DoWork catches it without logging.
 */
using System;

namespace BellaLixService
{
    internal class ServiceStopException : Exception
    {
        public ServiceStopException()
            : base()
        { }
    }
}
