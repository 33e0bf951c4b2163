using System;
using Microsoft.Exchange.WebServices.Data;

namespace NXExchangeShared.ExchangeService
{
    /// <summary>
    /// An exchange service item over a bound Exchange item.
    /// </summary>
    public class ServiceItem : IServiceItem
    {
        private readonly Item _item;

        public ServiceItem(Item item)
        {
            _item = item;
        }

        public Item ExchangeItem { get { return _item; } }

        public ItemId Id { get { return _item.Id; } }

        public string MessageSubject { get { return _item.Subject; } }

        public DateTime MessageDateTimeCreated { get { return _item.DateTimeCreated; } }

        public DateTime MessageDateTimeSent { get { return _item.DateTimeSent; } }

        public DateTime MessageDateTimeReceived { get { return _item.DateTimeReceived; } }

        public string MessageSender { get { return Format((_item as EmailMessage)?.Sender); } }

        public string MessageReceivedBy { get { return Format((_item as EmailMessage)?.ReceivedBy); } }

        public int AttachmentsCount { get { return _item.Attachments.Count; } }

        private static string Format(EmailAddress address)
        {
            return null == address ? string.Empty : address.ToString();
        }
    }
}
