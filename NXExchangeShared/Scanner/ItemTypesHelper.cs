using System;
using Microsoft.Exchange.WebServices.Data;
using SharedCS.Counters;

namespace NXExchangeShared.Scanner
{
    /// <summary>
    /// Provides helper functions for the various item types encountered when
    /// stepping through a mailbox
    /// </summary>
    public class ItemTypesHelper
    {
        /// <summary>
        /// Return true if item is a supported type.
        /// </summary>
        /// <param name="exchangeItem"></param>
        /// <returns></returns>
        public static bool IsSupportedItemType(Item exchangeItem)
        {
            // Only e-mail messages count; other item types are unsupported even when they carry
            // attachments.
            return null != exchangeItem && exchangeItem is EmailMessage && ItemHasSupportedAttachment(exchangeItem);
        }

        /// <summary>
        /// Returns true if item has one or more supported attachment. 
        /// </summary>
        /// <param name="exchangeItem"></param>
        /// <returns></returns>
        public static bool ItemHasSupportedAttachment(Item exchangeItem)
        {
            // Returns false without reading Attachments when the item reports no attachments.
            if (!exchangeItem.HasAttachments) { return false; }

            foreach (Attachment attachment in exchangeItem.Attachments)
            {
                // We shouldn't enter items as attachments into the counters for now.
                if (attachment is ItemAttachment)
                {
                    continue;
                }
                // Apparently some attachments have a null name, but then we can't process them anyways:
                if (attachment.Name == null)
                {
                    continue;
                }
                // Determine whether attachment is a supported extension.
                string simpleExt = SupportedFileType.GetCanonicalExtension(attachment.Name);
                SupportedFileType.Type fileType = SupportedFileType.FromExtension(simpleExt);
                // The first supported extension is enough; the remaining attachments are not
                // examined.
                if (SupportedFileType.Type.NOT_SUPPORTED != fileType)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sums the sizes of every non-null attachment, item attachments included, e.g. 1000 + 2500
        /// gives 3500.
        /// </summary>
        public static ulong AttachmentFileSize(Item exchangeItem)
        {
            ulong totalAttSize = 0;
            foreach (Attachment att in exchangeItem.Attachments)
            {
                if (null != att)
                {
                    totalAttSize += (ulong)att.Size;
                }
            }

            return totalAttSize;
        }
    }
}
