using Microsoft.Exchange.WebServices.Data;
using NXExchangeShared;
using NXExchangeShared.ExchangeService;
using NXExchangeShared.Scanner;
using SharedCS;
using System;
using System.Collections.Generic;

namespace BellaLix
{
    /// <summary>
    /// Applies attachment changes to a bound item in two server steps: create the new attachments,
    /// then delete the replaced ones.
    /// </summary>
    public class AttachmentsUpdater
    {
        public enum AttachmentsUpdateError
        {
            NoError = 0,
            CreateAttachmentsError,
            DeleteAttachmentsRebindingError,

        }

        private Item _boundItem;
        private int _attchCountBeforeItemInMemoryUpdated = 0;
        private IContextInfo _context;
        private INXExchangeService _service;
        private List<Attachment> _listAttachToRemove;

        private ExtendedPropertyDefinition[] _customPropertyDefs = new ExtendedPropertyDefinition[] { ItemExtendedPropertyUtilities.NXOptExtendedPropertyDefinition };

        public AttachmentsUpdater(INXExchangeService service, Item boundItem, List<Attachment> listAttachToRemove,
            int attchCountBeforeItemInMemoryUpdated, IContextInfo context)
        {
            _boundItem = boundItem;
            _attchCountBeforeItemInMemoryUpdated = attchCountBeforeItemInMemoryUpdated;
            _listAttachToRemove = listAttachToRemove;
            _context = context;
            _service = service;
        }

        /// <summary>
        /// Returns null with the error set to the step that failed; the delete step is never tried
        /// if creation fails.
        /// </summary>
        public Item Update(out AttachmentsUpdateError enumError)
        {
            enumError = AttachmentsUpdateError.NoError;

            Item itemWithCreatedAttachments = _service.CreateAttachmentsUpdateItem(_boundItem,
                _attchCountBeforeItemInMemoryUpdated, _customPropertyDefs, _context);

            if (itemWithCreatedAttachments == null)
            {
                enumError = AttachmentsUpdateError.CreateAttachmentsError;
                return null;
            }

            // The count after creation becomes the baseline handed to the delete step.
            _attchCountBeforeItemInMemoryUpdated = itemWithCreatedAttachments.Attachments.Count;

            RemoveAttachments(itemWithCreatedAttachments, _listAttachToRemove, _context);

            Item itemWithAttachmentsRemoved =
                _service.DeleteAttachmentsUpdateItem(itemWithCreatedAttachments, _attchCountBeforeItemInMemoryUpdated, _customPropertyDefs, _context);

            if (itemWithAttachmentsRemoved == null)
            {
                enumError = AttachmentsUpdateError.DeleteAttachmentsRebindingError;
                return null;
            }

            return itemWithAttachmentsRemoved;
        }

        ///<summary>
        ///This method checks the boundItem attachments collection to remove attachment within listAttachToRemove.
        ///<param name="boundItem">An Exchange Item with live updated attachments collection</param>
        ///<param name="listAttachToRemove">List of contained all attachments that was modified in the item attachments collection</param>
        ///</summary>
        private void RemoveAttachments(Item boundItem, List<Attachment> listAttachToRemove, IContextInfo context)
        {
            Attachment attachment = null;
            try
            {
                foreach (Attachment attachToRemove in listAttachToRemove)
                {
                    foreach (Attachment realAttachment in boundItem.Attachments)
                    {
                        if (attachToRemove.Id == realAttachment.Id)
                        {
                            attachment = realAttachment;
                            boundItem.Attachments.Remove(realAttachment);
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                NXLogger.LogException(e, true, "Error trying to get information about item from server for fatal exception message.", context.ToString());

                //log to event log
                NXEventLogger.LogDetectFatal(NXLogger.GetLastMessage());

                // Sender and recipient are left empty for an item that is not an email message, and
                // the attachment details for a failure before any attachment matched.
                EmailMessage emailItem = boundItem as EmailMessage;
                string attDetails = String.Format("Attachment filename: {0}, Attachment size: {1}",
                    attachment?.Name, attachment?.Size);
                throw new NXPowerLiteFatalException(String.Format("Failed to remove attachments in memory. ITEM DETAILS: Subject: {0}, Creation Date: {1}, Sent Date: {2}, Received Date: {3}, Sender: {4}, Recipient: {5}.  Last processed ATTACHMENT DETAILS: {6}",
                    boundItem.Subject, boundItem.DateTimeCreated,
                    boundItem.DateTimeSent, boundItem.DateTimeReceived, emailItem?.Sender, emailItem?.ReceivedBy,
                    attDetails),
                    NXPowerLiteFatalException.FatalExceptionType.FatalExceptionMustRethrow);
            }
        }
    }
}
