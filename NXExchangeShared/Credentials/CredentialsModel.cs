namespace NXExchangeShared.Credentials
{
    using Microsoft.Exchange.WebServices.Data;
    using NXExchangeShared.SvcConfigProvider;
    using SharedCS;
    using SharedCS.ServiceConfig;
    using SharedCS.ServiceConfig.Model;
    using System;
    using System.Collections.Generic;
    using System.DirectoryServices;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Security.Principal;
    using NXExchangeShared.ExchangeService;
    using System.ServiceProcess;

    /// <summary>
    /// Holds the Exchange and directory credentials, the EWS endpoint and the directory host, and
    /// can restore them from the config database and Windows Credential Manager.
    /// </summary>
    public class CredentialsModel : ICredentialsModel, IDirectoryRootOwner, IWebCredentialsOwner, IReadOnlyCredentials
    {
        // HRESULT of "The server is not operational".
        private const int ServerDownErrorCode = unchecked((int)0x8007203A);

        // HRESULT of "Logon failure: unknown user name or bad password".
        private const int LogonFailureErrorCode = unchecked((int)0x8007052E);

        // WebCredentials used as the Exchange credential.
        private WebCredentials _credExchange;

        // A directory entry will be used for Active Directory credential.
        private DirectoryEntry _credActiveDirectory;

        // Ews endpoint url, This used by the WebService client to connect to the exchange service.
        // Here store and recover the url from the service configuration database.
        private string _ewsURL;

        // Supplied Host
        private string _host;
        private string _ewsUsername;


        /// <summary>
        /// Default Constructor
        /// </summary>
        /// <param name="bAttemptToRecoverPersistentState"></param>
        public CredentialsModel(bool bAttemptToRecoverPersistentState)
        {
            // The flag is true only when both the Exchange and the directory credentials came back
            // non-null.
            PersistentStateRecovered = false;
            if (bAttemptToRecoverPersistentState == true)
            {
                // Recover any previously supplied state for this user.
                RecoverPersistentState();
                if ((_credExchange != null) && (_credActiveDirectory != null))
                {
                    PersistentStateRecovered = true;
                }
            }
        }


        /// <summary>
        /// ExchangeCredentials
        /// </summary>
        public WebCredentials ExchangeCredentials
        {
            get
            {
                return _credExchange;
            }
            set
            {
                _credExchange = value;
            }
        }

        /// <summary>
        /// Active Directory Credentials
        /// </summary>
        public DirectoryEntry ActiveDirectoryCredentials
        {
            get
            {
                return _credActiveDirectory;
            }
            set
            {
                _credActiveDirectory = value;
            }
        }

        /// <summary>
        /// Exchange service endpoint url
        /// </summary>
        public string EwsUrl
        {
            get
            {
                return _ewsURL;
            }
            set
            {
                _ewsURL = value;
            }
        }

        /// <summary>
        /// Host of Active Directory Server
        /// </summary>
        public string Host
        {
            get
            {
                return _host;
            }
            set
            {
                _host = value;
            }
        }

        /// <summary>
        /// Persistent state recovered?
        /// </summary>
        public bool PersistentStateRecovered { get; set; }

        /// <summary>
        /// Authenticated AD server user name which at domain level
        /// </summary>
        public string AuthenticatedUsername
        {
            // This throws if no directory entry has been set, because _credActiveDirectory is
            // dereferenced without a null check.
            get
            {
                // DN is the username to connect to the directory.
                if (_credActiveDirectory.Username != null)
                {
                    return _credActiveDirectory.Username;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public string EwsUsername
        {
            get
            {
                return _ewsUsername;
            }
            set
            {
                _ewsUsername = value;
            }
        }
        

        /// <summary>
        /// Recover persistent state.
        /// </summary>
        public void RecoverPersistentState()
        {
            NXLogger.LogTrace("CredentialsModel.RecoverPersistentState");

            // 1) Recover the end point from SvcConfigProvider db - persistent security data.
            SvcConfigurationProviderDBManager SvcConfigProviderDBManager = new SvcConfigurationProviderDBManager();
            // The URL and host are read before credentials, so they are set even when the
            // credential recovery below fails.
            _ewsURL = SvcConfigProviderDBManager.SvcConfigProvider.ExchangeURL;
            _host = SvcConfigProviderDBManager.SvcConfigProvider.ActiveDirectoryIPAddress;

            // 2) Get exchange credentials from credential manager
            Credential credential = CredentialManagerWrapper.ReadCredential(CredentialManagerConstants.EXCHANGE_CREDENTIAL_PERSIST_LABEL);

            if (credential != null)
            {
                string username, domain;
                // A stored name such as "bob@corp" is split into name "bob" and domain "corp". A
                // name with more than one '@' leaves both parts empty.
                CredentialUtils.SplitUsername(credential.UserName, out username, out domain);

                NXLogger.LogInfo(string.Format("Recovering WebCredentials for login {0} with domain {1}", username, domain));
                _credExchange = new WebCredentials(username, credential.Password, domain);
                if (String.IsNullOrEmpty(username))
                {
                    _ewsUsername = string.Empty;
                }
                else
                {
                    _ewsUsername = username;
                }
                NXLogger.LogInfo((_credExchange != null) ? "Successful" : "Unsuccessful");
                credential = null;
            }
            else
            {
                NXLogger.LogError(@"Failed to recover Exchange credentials from Windows Credential Manager.");
                // Without Exchange credentials the directory credential is not attempted, so
                // _credActiveDirectory keeps its previous value.
                return;
            }

            // 3) Get domain controller credentials from credential manager
            Credential credentialDC = CredentialManagerWrapper.ReadCredential(CredentialManagerConstants.DOMAIN_CONTROLLER_CREDENTIAL_PERSIST_LABEL);

            try
            {
                if (credentialDC != null)
                {
                    NXLogger.LogInfo(string.Format("Recovering DirectoryEntry for {0} with login {1}", _host, credentialDC.UserName));
                    _credActiveDirectory = CredentialUtils.CreateDirectoryEntry(_host, credentialDC.UserName, credentialDC.Password);
                }
                else // recover process use the current login to establish connnection to directory service
                {
                    NXLogger.LogInfo(string.Format("Recovering DirectoryEntry for {0} using current login", _host));
                    // An empty username makes CreateDirectoryEntry connect as the current Windows
                    // login.
                    _credActiveDirectory = CredentialUtils.CreateDirectoryEntry(_host, string.Empty, string.Empty);
                }

                NXLogger.LogInfo((_credActiveDirectory != null) ? "Successful" : "Unsuccessful");

            }
            catch (Exception e)
            {
                NXLogger.LogError(string.Format("Could not reconnect to Active Directory Server: {0}", e.Message));
                // Any directory failure also clears the Exchange credential, so
                // PersistentStateRecovered stays false.
                _credExchange = null;
                _credActiveDirectory = null;
            }
            credentialDC = null;
            // Forces a collection after dropping the references to the credential objects that
            // held passwords.
            GC.Collect();
        }


        /// <summary>
        /// Get login user name which from current windows identity
        /// </summary>
        /// <returns></returns>
        public string CurrentUIUserName()
        {
            string rtn = WindowsIdentity.GetCurrent().Name;
            return ExpandMachineName(rtn, Environment.MachineName);
        }

        /// <summary>
        /// Old style login name easier to compare with service login name.
        /// </summary>
        /// <param name="currentUser"></param>
        /// <param name="machineName"></param>
        /// <returns></returns>
        public static string ExpandMachineName(string currentUser, string machineName)
        {
            // Only names starting with ".\" are rewritten, for example ".\svc" on machine PC1
            // becomes "PC1\svc". Every other name is returned unchanged.
            string rtn = currentUser;
            string pre1 = @".\";
            string pre2 = machineName + @"\";
            if (currentUser.StartsWith(pre1))
            {
                string[] users = currentUser.Split(@"\".ToCharArray());
                rtn = string.Empty;

                foreach (string u in users)
                {
                    // Only the first "." segment is replaced with the machine prefix. Later
                    // segments are re-joined with backslashes.
                    if (u.Equals(@".") && rtn.Equals(string.Empty))
                    {
                        rtn = pre2;
                        continue;
                    }

                    if (!rtn.EndsWith(@"\"))
                    {
                        rtn += @"\";
                    }

                    rtn += u;
                }
            }

            return rtn;

        }

        /// <summary>
        /// Name of the optimizer windows service
        /// </summary>
        /// <returns></returns>
        private string GetServiceName()
        {
            return "NXExchangeOptimizerSvc";
        }

        /// <summary>
        /// Get the configuration of the optimizer windows service
        /// </summary>
        /// <returns></returns>
        public IServiceConfig GetServiceConfig()
        {
            string serviceName = GetServiceName();
            ServiceController controller = new ServiceController(serviceName);
            return new ServiceConfigModel(serviceName, controller);
        }

        /// <summary>
        /// Check the supplied logon against the windows service
        /// </summary>
        /// <param name="serviceUserLogOn"></param>
        /// <param name="serviceLogOnPassword"></param>
        /// <returns></returns>
        public bool ValidateServiceLogOn(string serviceUserLogOn, string serviceLogOnPassword)
        {
            // Any result other than Success counts as a failed logon.
            return ServiceConfigResult.Success == GetServiceConfig().CheckServiceCredentials(serviceUserLogOn, serviceLogOnPassword);
        }

        /// <summary>
        /// Does the service run under another account than the current user?
        /// </summary>
        /// <returns></returns>
        public bool ServiceLogonNeedsChanging()
        {
            string serviceName = GetServiceName();
            WindowsService service = new WindowsService(serviceName);
            string currentUserName = WindowsIdentity.GetCurrent().Name;
            NTAccount currentAccount = new NTAccount(currentUserName);
            string serviceUserName = ExpandMachineName(service.UserName, Environment.MachineName);
            NTAccount serviceAccount = new NTAccount(serviceUserName);
            return !serviceAccount.Equals(currentAccount);
        }

        /// <summary>
        /// Classify an error from the domain controller
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="mailboxes"></param>
        /// <returns></returns>
        public DomainControllerErrorEnum DomainControllerError(Exception ex, IEnumerable<string> mailboxes)
        {
            // With no exception, a null or empty mailbox list means the directory returned
            // nothing, which counts as NoMailboxes.
            if ((ex == null && mailboxes == null) || (ex == null && mailboxes != null && !mailboxes.Any()))
            {
                return DomainControllerErrorEnum.NoMailboxes;
            }

            if (ex != null)
            {
                COMException comException = ex as COMException;
                if (comException != null)
                {
                    if (comException.ErrorCode == ServerDownErrorCode)
                    {
                        return DomainControllerErrorEnum.ServerDown;
                    }

                    if (comException.ErrorCode == LogonFailureErrorCode)
                    {
                        return DomainControllerErrorEnum.LogonFailure;
                    }
                }

                // Any non-COM exception, and any COM code other than the two known ones, maps to
                // Unknown.
                return DomainControllerErrorEnum.Unknown;
            }

            return DomainControllerErrorEnum.NoError;
        }

        public ExchangeAuthenticationErrorEnum ExchangeAuthenticationError(Exception ex)
        {
            // Any exception that is not a certificate exception, including null, is reported as
            // GeneralError.
            ExchangeCertificateException untrust = ex as ExchangeCertificateException;
            if (null != untrust)
            {
                switch (untrust.CertStatus)
                {
                    case ExchangeCertificateException.Status.NameMismatch:
                        return ExchangeAuthenticationErrorEnum.NameMismatchError;
                    case ExchangeCertificateException.Status.Untrusted:
                        return ExchangeAuthenticationErrorEnum.UntrustedCertificateError;
                    default:
                        return ExchangeAuthenticationErrorEnum.GeneralError;
                }
            }

            return ExchangeAuthenticationErrorEnum.GeneralError;
        }
    }
}
