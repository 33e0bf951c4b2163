/*
 * An exception that carries which kind of certificate failure occurred and the host name that was
 * expected, both set once in the constructor and exposed read-only.
 */
using System;

namespace NXExchangeShared.ExchangeService
{
    public class ExchangeCertificateException : Exception
    {
        public enum Status
        {
            Untrusted,
            NameMismatch
        }

        Status _certStatus;
        public Status CertStatus
        {
            get { return _certStatus; }
        }

        string _expectedHostName;
        public String ExpectedHostName
        {
            get { return _expectedHostName; }
        }

        /// <summary>
        /// Status and host name are stored unchanged here; no setters exist, so they cannot change
        /// later.
        /// </summary>
        public ExchangeCertificateException(string msg, Status certStatus, string expectedHostName)
            : base(msg)
        {
            _certStatus = certStatus;
            _expectedHostName = expectedHostName;
        }
    }
}
