/*
 * Wraps an Exchange web services Item so scanners can read its id, last-modified time and file
 * attachments through INXItem, and hand it to a visitor by double dispatch. Attachments are
 * fetched on first access and then cached for the wrapper's lifetime.
 */
namespace NXExchangeScannerFramework
{
    using System;
    using System.Collections.Generic;
    using SharedCS.Counters;
    using Microsoft.Exchange.WebServices.Data;
    using NXExchangeShared;
    using NXExchangeShared.ExchangeService;
    using NXExchangeShared.Scanner;

    public class NXItem : INXItem
    {
        private Item _item;
        private List<INXAttachment> _attachments;

        public ItemId Id
        {
            get { return _item.Id; }
        }

        public List<INXAttachment> Attachments
        {
            get
            {
                // make attachment list lazy
                if (_attachments == null)
                {
                    // Runs only while the cache is null, so later reads reuse this same list
                    // rather than fetching again.
                    _attachments = NXAttachmentsHelper.GetFileAttachments(_item, true);
                }
                return _attachments;
            }
        }

        public DateTime LastModified
        {
            get { return _item.LastModifiedTime; }
        }

        public Item ExchangeItem
        {
            get { return _item; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NXItem"/> class.
        /// </summary>
        /// <param name="item">The item.</param>
        public NXItem(Item item)
        {
            _item = item;
        }

        public void Accept(INXItemVisitor visitor, INXExchangeService service, IScanStateCountersBase counters, IScanStopPause scanStopPause, IContextInfo context)
        {
            // Passing this lets the visitor's Visit overload for this item type run, with all scan
            // context forwarded unchanged.
            visitor.Visit(this, service, counters, scanStopPause, context);
        }
    }
}
