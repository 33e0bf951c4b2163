/*
 * An exception that carries a FatalExceptionType. Throwers choose the kind through the
 * two-argument constructor, and catchers read it back from FatalExepctionType.
 */
using System;

namespace SharedCS
{
    /// <summary>
    /// An error after which the run cannot go on; its kind decides the report status.
    /// </summary>
    public class NXPowerLiteFatalException : Exception
    {
        public enum FatalExceptionType
        {
            General,
            ServiceRequest,
            ServiceRequestTimeout,
            ExOnPremiseCredentialsFailure,
            OX365CredentialsFailure,
            NonTransientException,
            UnknownFatalException,
            FatalExceptionMustRethrow,
            OptimizerInternal,
            ExchangeChangedState
        }

        /// <summary>
        /// Defaults to General, so a thrower that needs a specific report status must use the
        /// two-argument constructor instead.
        /// </summary>
        public NXPowerLiteFatalException(string message)
            : this(message, FatalExceptionType.General)
        {
        }

        public NXPowerLiteFatalException(string message, FatalExceptionType fatalExceptionType)
            : base(message)
        {
            FatalExepctionType = fatalExceptionType;
        }

        public FatalExceptionType FatalExepctionType { get; private set; }
    }
}
