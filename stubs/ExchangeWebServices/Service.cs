// Stand-in for the Exchange Web Services client library and the Exchange server: credentials, impersonation,
// ids, responses, exceptions and the enumerations the callers use.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public sealed class WebCredentials
    {
        public WebCredentials(string username, string password, string domain)
        {
            User = username;
            Password = password;
            Domain = domain;
        }

        internal string User { get; private set; }

        internal string Password { get; private set; }

        internal string Domain { get; private set; }
    }

    public sealed class ImpersonatedUserId
    {
        /// <summary>
        /// idType is dropped; the library keeps it as IdType next to Id.
        /// </summary>
        public ImpersonatedUserId(ConnectingIdType idType, string id)
        {
            Id = id;
        }

        public string Id { get; private set; }
    }

    public sealed class AlternateId
    {
        /// <summary>
        /// format and mailbox are dropped; the library keeps them as Format and Mailbox next to
        /// UniqueId.
        /// </summary>
        public AlternateId(IdFormat format, string id, string mailbox)
        {
            UniqueId = id;
        }

        public string UniqueId { get; private set; }
    }

    public interface ITraceListener
    {
        void Trace(string traceType, string traceMessage);
    }

    public enum ExchangeVersion
    {
        Exchange2010_SP1
    }

    public enum TraceFlags
    {
        None
    }

    public enum ConnectingIdType
    {
        SmtpAddress
    }

    public enum IdFormat
    {
        EwsId
    }

    public enum ServiceResult
    {
        Success, Error
    }

    public enum ServiceError
    {
        NoError, ErrorBatchProcessingStopped, ErrorFolderNotFound, ErrorImpersonateUserDenied, ErrorImpersonationDenied,
        ErrorImpersonationFailed, ErrorNonExistentMailbox, ErrorIncorrectSchemaVersion, ErrorInvalidRequest, ErrorInvalidLicense,
        ErrorItemNotFound, ErrorMailboxNotFound, ErrorMailboxStoreUnavailable
    }

    public class ServiceResponse
    {
        internal ServiceResponse()
        {
            ErrorDetails = new Dictionary<string, string>();
            ErrorProperties = new Collection<PropertyDefinitionBase>();
        }

        internal ServiceResponse(ServiceError errorCode, string errorMessage) : this()
        {
            Result = ServiceResult.Error;
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }

        public ServiceResult Result { get; private set; }

        public ServiceError ErrorCode { get; private set; }

        public string ErrorMessage { get; private set; }

        public IDictionary<string, string> ErrorDetails { get; private set; }

        public Collection<PropertyDefinitionBase> ErrorProperties { get; private set; }
    }

    public sealed class GetItemResponse : ServiceResponse
    {
        internal GetItemResponse(Item item)
        {
            Item = item;
        }

        internal GetItemResponse(ServiceError errorCode, string errorMessage) : base(errorCode, errorMessage)
        {
        }

        public Item Item { get; private set; }
    }

    public sealed class CreateAttachmentResponse : ServiceResponse
    {
        internal CreateAttachmentResponse(Attachment attachment)
        {
        }
    }

    public sealed class DeleteAttachmentResponse : ServiceResponse
    {
        internal DeleteAttachmentResponse(Attachment attachment)
        {
        }
    }

    public sealed class ServiceResponseCollection<TResponse> : IEnumerable<TResponse> where TResponse : ServiceResponse
    {
        private List<TResponse> _responses = new List<TResponse>();

        internal ServiceResponseCollection()
        {
        }

        public int Count
        {
            get { return _responses.Count; }
        }

        public TResponse this[int index]
        {
            get { return _responses[index]; }
        }

        public ServiceResult OverallResult
        {
            get { return _responses.Any(r => ServiceResult.Error == r.Result) ? ServiceResult.Error : ServiceResult.Success; }
        }

        internal void Add(TResponse response)
        {
            _responses.Add(response);
        }

        public IEnumerator<TResponse> GetEnumerator()
        {
            return _responses.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _responses.GetEnumerator();
        }
    }

    public class ServiceRemoteException : Exception
    {
        public ServiceRemoteException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class ServiceResponseException : ServiceRemoteException
    {
        /// <summary>
        /// Built from a code and a message alone; the library's exception is built from a
        /// ServiceResponse, exposes it as Response and takes ErrorCode from it.
        /// </summary>
        public ServiceResponseException(ServiceError errorCode, string message) : base(message, null)
        {
            ErrorCode = errorCode;
        }

        public ServiceError ErrorCode { get; private set; }
    }

    public class ServiceRequestException : ServiceRemoteException
    {
        public ServiceRequestException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public sealed class CreateAttachmentException : ServiceRemoteException
    {
        internal CreateAttachmentException(ServiceResponseCollection<CreateAttachmentResponse> serviceResponses, string message) : base(message, null)
        {
            ServiceResponses = serviceResponses;
        }

        public ServiceResponseCollection<CreateAttachmentResponse> ServiceResponses { get; private set; }
    }

    public sealed class DeleteAttachmentException : ServiceRemoteException
    {
        internal DeleteAttachmentException(ServiceResponseCollection<DeleteAttachmentResponse> serviceResponses, string message) : base(message, null)
        {
            ServiceResponses = serviceResponses;
        }

        public ServiceResponseCollection<DeleteAttachmentResponse> ServiceResponses { get; private set; }
    }

    public class AutodiscoverLocalException : Exception
    {
        public AutodiscoverLocalException(string message) : base(message)
        {
        }
    }
}
