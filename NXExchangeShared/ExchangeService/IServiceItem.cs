/*
 * Describes an Exchange email item through read-only members: the underlying Item and its id, plus
 * subject, sender, received-by, created, sent and received times, and attachment count.
 */
using System;
using Microsoft.Exchange.WebServices.Data;

namespace NXExchangeShared.ExchangeService
{
    /// <summary>
    /// An exchange service item.
    /// </summary>
    public interface IServiceItem
    {
        Item ExchangeItem { get; }

        ItemId Id { get; }

        string MessageSubject { get; }

        DateTime MessageDateTimeCreated { get; }

        DateTime MessageDateTimeSent { get; }

        DateTime MessageDateTimeReceived { get; }

        string MessageSender { get; }

        string MessageReceivedBy { get; }
               
        int AttachmentsCount { get; }
    }
}
