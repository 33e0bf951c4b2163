using Microsoft.Exchange.WebServices.Data;
using NXExchangeShared.ExchangeService;

namespace NXExchangeShared.Credentials
{
    /// <summary>
    /// A context for the user to input credentials
    /// </summary>
    public interface IDeferredAuthenticationArgs
    {
        /// <summary>
        /// Holds the values gathered while credentials are entered, for later authentication.
        /// </summary>
        string EWSURL { get; set; }
        WebCredentials ExchangeCredentials { get; set; }
        INXExchangeService ExchangeService { get; set; }
    }
}
