/*
 * Loads an Exchange item by id with the requested property set through the EWS managed API and
 * returns it wrapped in a ServiceItem behind IServiceItem.
 */
using Microsoft.Exchange.WebServices.Data;

namespace NXExchangeShared.ExchangeService
{
    public class NXExchangeServiceProxy : INXExchangeServiceProxy
    {
        public IServiceItem ItemBind(Microsoft.Exchange.WebServices.Data.ExchangeService service, ItemId itemId, PropertySet propSet)
        {
            Item item = Item.Bind(service, itemId, propSet);
            return new ServiceItem(item);
        }
    }
}
