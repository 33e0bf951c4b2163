/*
 * Declares the credential contracts. Three narrow views expose only the Exchange web credentials,
 * only the directory entry, or read-only connection details. A full model can set those values,
 * check a service logon and turn exceptions into the two error enums declared below.
 */
using System.Collections.Generic;
using System.DirectoryServices;
using Microsoft.Exchange.WebServices.Data;
using SharedCS.ServiceConfig.Model;

namespace NXExchangeShared.Credentials
{

    public interface IWebCredentialsOwner
    {
        WebCredentials ExchangeCredentials { get;}
    }

    public interface IDirectoryRootOwner
    {
        DirectoryEntry ActiveDirectoryCredentials { get;}
    }

    public interface IReadOnlyCredentials
    {
        string EwsUrl { get; }
        string Host { get; }
        string AuthenticatedUsername { get; }
        string EwsUsername { get; }
        bool ServiceLogonNeedsChanging();
    }

    public interface ICredentialsModel
    {
        WebCredentials ExchangeCredentials { get; set; }
        DirectoryEntry ActiveDirectoryCredentials { get; set; }

        string EwsUrl { get; set; }
        /// <summary>
        /// Host and EwsUsername can only be set through this model; they are read through
        /// IReadOnlyCredentials.
        /// </summary>
        string Host { set; }
        string EwsUsername { set; }
      
       
        string CurrentUIUserName();
    
        IServiceConfig GetServiceConfig();
        bool ValidateServiceLogOn(string serviceUserLogOn, string serviceLogOnPassword);

        /// <summary>
        /// Classifies an exception, together with the mailboxes involved, into a single
        /// DomainControllerErrorEnum value.
        /// </summary>
        DomainControllerErrorEnum DomainControllerError(System.Exception ex, IEnumerable<string> mailboxes);
        ExchangeAuthenticationErrorEnum ExchangeAuthenticationError(System.Exception ex);        
    }

    public enum ExchangeAuthenticationErrorEnum
    {
        NoError,
        NameMismatchError,
        UntrustedCertificateError,
        GeneralError
    }

    public enum DomainControllerErrorEnum
    {
        NoError,
        ServerDown,
        LogonFailure,
        NoMailboxes,
        Unknown
    }
}
