using Microsoft.Exchange.WebServices.Data;

namespace NXExchangeShared.ExchangeService
{
    /// <summary>
    /// Proxies operation on the INXExchangeService.
    /// Exists purely for creating test doubles to replace behaviour of real INXExchangeService and simulate method calls 
    /// and results on the INXExchangeService that otherwise would require spinning up exchange and inserting items
    /// in order to test.
    /// </summary>
    public interface INXExchangeServiceProxy
    {
        /// <summary>
        /// Binds an Exchange item with the given property set and wraps it as an IServiceItem. Test
        /// doubles replace this call to return canned items without a live server.
        /// </summary>
        IServiceItem ItemBind(Microsoft.Exchange.WebServices.Data.ExchangeService service, ItemId itemId, PropertySet propSet);
    }
}
