using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Exchange.WebServices.Data;

using NXExchangeShared.Scanner;
using NXExchangeShared;
using SharedCS;

namespace BellaLix
{
    /// <summary>
    /// Snapshot of an item used to tell whether it was changed on the server between reads.
    /// </summary>
    class EmailStateCache
    {
        private List<INXAttachment> _cachedAttachments;
        private ItemId _cachedItemId;
        private DateTime _cachedLastModifiedTime;
        private ConversationId _cachedConversationId;
        private DateTime _cachedDateTimeCreated;
        private DateTime _cachedDateTimeReceived;
        private DateTime _cachedDateTimeSent;
        private Int32 _cachedItemSize;

        public EmailStateCache(Item emailItem)
        {
            _cachedAttachments = NXAttachmentsHelper.GetFileAttachments(emailItem, false);
            _cachedItemId = emailItem.Id;
            _cachedLastModifiedTime = emailItem.LastModifiedTime;
            _cachedConversationId = emailItem.ConversationId;
            _cachedDateTimeCreated = emailItem.DateTimeCreated;
            _cachedDateTimeReceived = emailItem.DateTimeReceived;
            _cachedDateTimeSent = emailItem.DateTimeSent;
            _cachedItemSize = emailItem.Size;
        }

        /// <summary>
        /// File attachments are compared first, by count and then element by element in order; the
        /// other properties are checked only when those match, and the first difference found is
        /// the one logged.
        /// </summary>
        public bool IsUnchanged(Item emailItem)
        {
            bool bUnchanged = false;

            //get attachments to compare with cached attachments
            List<INXAttachment> allAttachments = NXAttachmentsHelper.GetFileAttachments(emailItem, false);

            //should compare count first as this is the quickest way of determining change
            bUnchanged = _cachedAttachments.Count == allAttachments.Count;

            if (!bUnchanged)
            {
                NXLogger.LogInfo("Attachment count differs.");
            }
            else
            {
                // SequenceEqual depends on how INXAttachment defines equality and on both lists
                // being in the same order.
                bUnchanged = _cachedAttachments.SequenceEqual(allAttachments);

                
                if (!bUnchanged)
                {
                    NXLogger.LogInfo("Attachments are not equal");
                }
            }

            //only go through other checks if the attachments are unchanged
            if (bUnchanged)
            {
                if (!_cachedItemId.Equals(emailItem.Id))
                {
                    NXLogger.LogInfo("Item.id differs.");
                    bUnchanged = false;
                }
                else if (!_cachedLastModifiedTime.Equals(emailItem.LastModifiedTime))
                {
                    NXLogger.LogInfo("LastModifiedTime differs.");
                    bUnchanged = false;
                }
                else if (!_cachedConversationId.Equals(emailItem.ConversationId))
                {
                    NXLogger.LogInfo("ConversationId differs.");
                    bUnchanged = false;
                }
                else if (!_cachedDateTimeCreated.Equals(emailItem.DateTimeCreated))
                {
                    NXLogger.LogInfo("DateTimeCreated differs.");
                    bUnchanged = false;
                }
                else if (!_cachedDateTimeReceived.Equals(emailItem.DateTimeReceived))
                {
                    NXLogger.LogInfo("DateTimeReceived differs.");
                    bUnchanged = false;
                }
                else if (!_cachedDateTimeSent.Equals(emailItem.DateTimeSent))
                {
                    NXLogger.LogInfo("DateTimeSent differs.");
                    bUnchanged = false;
                }
                else if (!_cachedItemSize.Equals(emailItem.Size))
                {
                    NXLogger.LogInfo("Item.Size differs.");
                    bUnchanged = false;
                }
            }
            return bUnchanged;
        }
    }
}
