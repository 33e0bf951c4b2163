using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;
using NXExchangeShared.ExchangeService;
using SharedCS.Counters;

namespace NXExchangeShared.Scanner
{
    /// <summary>
    /// Abstract an exchange email item.
    /// Every exchange item allows visitors to visit it and perform operations on it e.g. tagging, stripping, checking offsize etc.
    /// </summary>
    public interface INXItem
    {
        /// <summary>
        /// Retrieve the item id.
        /// </summary>
        ItemId Id { get; }

        /// <summary>
        /// The attachments associated with this item.
        /// </summary>
        List<INXAttachment> Attachments { get; }

        /// <summary>
        /// The date and time when item was last modified;
        /// </summary>
        DateTime LastModified { get; }

        /// <summary>
        /// Get the underlying Exchange Item.
        /// For interfaces need a way of mapping the concrete item to an interface.
        /// </summary>
        Item ExchangeItem { get; }

        /// <summary>
        /// Operations to perform on an exchange email item.
        /// </summary>
        /// <param name="item">The item to perform operations on.</param>
        /// <param name="service">The service to use to perform the operations with.</param>
        /// <param name="counters">Current counters</param>
        /// <param name="scanStopPause">A mechanism for scanner to stop or pause</param>
        /// <param name="context">If an exception occurs then context can be provided to provide debugging information as to the circumstances under which the
        /// exception occurred.</param>
        void Accept(INXItemVisitor item,
                    INXExchangeService service,
                    IScanStateCountersBase counters,
                    IScanStopPause scanStopPause,
                    IContextInfo context);
    }
}
