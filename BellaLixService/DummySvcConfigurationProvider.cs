/*
 * Supplies a fixed Exchange web-service URL and directory IP address through the service
 * configuration interface, so callers checking HasConfigurationData always see data present.
 */
using NXExchangeShared.SvcConfigProvider;
using SharedCS;
namespace BellaLixService
{
    internal class DummySvcConfigurationProvider : ISvcConfigurationProvider
    {
        public bool HasConfigurationData()
        {
            // Both literals are non-empty, so this always returns true.
            return (ExchangeURL.Length > 0) && (ActiveDirectoryIPAddress.Length > 0);
        }

        public string ExchangeURL
        {
            get
            {
                return "https://exchange.example/ews/exchange.asmx";
            }
        }

        public string ActiveDirectoryIPAddress
        {
            get
            {
                return "10.186.1.107";
            }
        }
    }
}
