using System;

namespace NXExchangeShared.ExchangeService
{
    /// <summary>
    /// Wraps another exception which is returned when an
    /// intermittent Exchange DLL error is encountered.
    /// EWS throws a generic exception -> we actually know what the problem is:
    /// the web service is unable to be contacted! and throw the
    /// specific exception for that
    /// </summary>
    public class NXUnknownStateException : System.Exception
    {
        /// <summary>
        /// Instances of NXUnknownStateException just wrap another exception.
        /// </summary>
        /// <param name="origException"></param>
        public NXUnknownStateException(System.Exception origException)
        {
            // The wrapped exception goes here rather than into InnerException, so Message and
            // InnerException stay at their defaults.
            OrigException = origException;
        }
        public System.Exception OrigException { get; set; }
    }
}
