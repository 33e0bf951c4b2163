namespace NXExchangeShared.SvcConfigProvider
{
    /// <summary>
    /// Represents the configuration provided to the scanner service by the client.
    /// This is data that has been stored in inifile or registry.
    /// ======================================================    
    /// Parameters:
    /// =========== 
    ///     1. ActiveDirectoryIPAddress: 
    ///         
    ///     This parameter value defines the IP address or host name of the Active Directory server. 
    ///     If this parameter is not provided then:
    ///     a. Scanner service will not report an error condition
    ///     b. and will function to the best of its ability, deriving the active directory host from whoami.
    /// 
    ///     2. Host: 
    ///
    ///     This parameter value defines the Exchange Server that Email Scanner will access.
    ///     It is expected to be defined as Host per the following form: 
    ///     https://&lt;server&gt;/EWS/Exchange.asmx 
    ///     or https://&lt;service pathname&gt; depending on if autodiscovery is successful or not.; 
    ///     if it is not provided then the service will not operate and there will be an error reported.
    /// </summary>
    public interface ISvcConfigurationProvider
    {
        /// <summary>
        /// Returns if service has configuration data provided.
        /// </summary>
        /// <returns>
        /// True if service has configuration data provided.
        /// False otherwise.
        /// </returns>
        bool HasConfigurationData();

        /// <summary>
        /// Exchange Web Services endpoint used as Host, either the EWS asmx URL or an
        /// autodiscovered service path. If it is empty the service cannot operate and reports an
        /// error.
        /// </summary>
        string ExchangeURL { get; }

        /// <summary>
        /// Active Directory server address or host name. It may be empty, in which case the host is
        /// derived from whoami and no error is raised.
        /// </summary>
        string ActiveDirectoryIPAddress { get; }
    }
}
