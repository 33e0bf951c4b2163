/*
 * Exposes the Exchange handle, directory root path and validity flag of one credential set.
 */
using Microsoft.Exchange.WebServices.Data;

namespace NXExchangeShared.Credentials
{
    public interface IExchangeServiceCredentials
    {
        ExchangeHandle ExchangeHandle { get; }    
        string ActiveDirectoryRootPath { get; }
        bool IsValid { get;  }
    }
}
