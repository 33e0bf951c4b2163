/*
 * Immutable ISvcConfigurationProvider holding an Exchange URL and an Active Directory IP address,
 * as built by SvcConfigurationProviderDBManager from the stored row.
 */
namespace NXExchangeShared.SvcConfigProvider
{
    public class SvcConfigurationProviderDB : ISvcConfigurationProvider
    {
        private string _exchangeURL;
        private string _activeDirectoryIP;

        public SvcConfigurationProviderDB(string exchangeURL, string activeDirectoryIP)
        {
            _exchangeURL = exchangeURL;
            _activeDirectoryIP = activeDirectoryIP;
        }

        #region ISvcConfigurationProvider Members

        public bool HasConfigurationData()
        {
            // True only when both strings are non-empty; the manager's empty fallback therefore
            // reports no configuration.
            return (this.ExchangeURL.Length > 0) && (this.ActiveDirectoryIPAddress.Length > 0);
        }

        public string ExchangeURL
        {
            get { return _exchangeURL; }
        }

        public string ActiveDirectoryIPAddress
        {
            get { return _activeDirectoryIP; }
        }

        #endregion
    }
}
